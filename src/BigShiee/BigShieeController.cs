/*
 * Runs the Big Shiee boss across the tactic map's turn cycle, alternating its work by turn parity.
 * Init builds a shared BsContext and wires it both ways with the room spawner and attack
 * components, so all three read and write the same instance, flow and saveable data, and every
 * later call relies on that context. Each turn step first focuses the camera on the boss. Turn
 * start then performs the prepared attack and turn end prepares the next one, with room spawning
 * and dropping on alternate turns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    [CreateAssetMenu(fileName = "BigShieeController", menuName = "MetalSlug/Bosses/Big Shiee/BigShieeController")]
    public class BigShieeController : BaseBossController
    {
        [SerializeField] private BossModuleSheet _mainModule;
        [SerializeField] private BossContextProvider _contextProvider;
        [SerializeField] private Vector2 _cameraOffset;
        [SerializeField] private BossMargaretReaction _firstTurnReaction;
        [SerializeField] private SArrival _arrival;
        [SerializeField] private BsRoomSpawner _roomSpawner;
        [SerializeField] private BsAttack _attack;
        [SerializeField] private float _delayBeforePlay = .5f;
        [SerializeField] private int _sortingOrder = 10;

        [Serializable]
        private struct SArrival
        {
            public Vector3 originOffset;
            public float speed;
            public bool follow;
        }

        private BsContext Context { get; set; }
        /// <summary>
        /// Added to the flow's turn count so that debug-forced turns advance parity without the
        /// flow counting them; it is reset to zero on Init.
        /// </summary>
        private int TurnOffset { get; set; }

        internal BsRoomSpawner RoomSpawner => _roomSpawner;
        internal BsAttack Attack => _attack;
        internal BigShieeInstance Instance => Context.instance;
        internal string LatestWeapon => Context.saveableData.latestWeaponPick;
        internal int Turn => Context.flow.Turns + TurnOffset;

        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            BigShieeInstance instance = boss as BigShieeInstance;

            Context = _contextProvider.GetContext<BsContext, BigShieeInstance, BigShieeController, BigShieeData>(instance, this, _mainModule);
            Context.roomSpawner = _roomSpawner;
            Context.attack = _attack;
            _roomSpawner.context = Context;
            _attack.context = Context;
            TurnOffset = 0;

            instance.BsView.SetSortingOrder(_sortingOrder);
            // Disables the boss's own nodes inside the first revealed room before node ranges are
            // computed.
            DeactivateRoom();
            _roomSpawner.SetNodeRanges();
            yield break;
        }

        internal override IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            Context.saveableData = data.bigShiee;
            DeactivateRoom();
            // After loading a save whose last attack was the uber cannon, the appear animation is
            // replayed so the model and its nodes return to cannon mode.
            if (_attack.LastAttackWasUberCannon())
            {
                yield return Context.instance.PrepareUberCannon(tacticMap);
            }

            _roomSpawner.SetNodeRanges();
        }

        internal override IEnumerator Prepare()
        {
            return _roomSpawner.Init();
        }

        internal override IEnumerator Turn0()
        {
            yield return Focus();
            yield return _attack.Prepare(EOddEven.Odd);
            yield return Context.MargaretReaction(_firstTurnReaction);
        }

        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            yield return Focus();
            // Parity is taken before the attack runs. Turn 4 gives 0, so the attack is followed by
            // a room drop; Turn 5 gives 1 and only attacks.
            int currentTurn = Turn % 2;
            yield return _attack.Perform();
            if (currentTurn == 0)
            {
                yield return _roomSpawner.Drop();
            }
            _roomSpawner.SetNodeRanges();
        }

        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
        {
            yield return Focus();
            // Turn is read again at the end of the same turn. An even value prepares the even
            // attack. An odd value first spawns rooms and readies their drop, then prepares the
            // odd attack, so spawns happen on odd turn ends and drops on even turn starts.
            int nextTurn = Turn % 2;
            switch (nextTurn)
            {
                case 0:
                    yield return _attack.Prepare(EOddEven.Even);
                    break;

                case 1:
                    yield return _roomSpawner.SpawnAndPrepareDrop();
                    yield return _attack.Prepare(EOddEven.Odd);
                    break;
            }
        }

        internal override BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = default)
        {
            // Returns a fresh BossData holding only this boss's saveable data, ignoring the
            // bossData passed in.
            return new BossData(boss) { bigShiee = Context.saveableData };
        }

        internal IEnumerator ForceTurn()
        {
            yield return TurnStart(Context.Graph, Context.instance);
            yield return TurnEnd(Context.Graph, Context.instance);
            // Incremented after both halves, so the forced turn runs with the current parity and
            // the next read of Turn moves on by one, for example from 2 to 3.
            TurnOffset++;
        }

        internal IEnumerator Focus()
        {
            yield return Context.flow.FocusBoss(_cameraOffset);
            yield return new RentetorWaitForSeconds(_delayBeforePlay);
        }

        public IEnumerator ArrivalRoutine()
        {
            // The camera snaps to the offset origin first. Then, inside the optional follow scope,
            // the boss is placed there and walks back to its current node at the configured speed.
            Vector3 origin = Context.CurrentNode.ElevatedPosition + _arrival.originOffset;
            Context.flow.Camera.FocusImmediate(origin + _cameraOffset.ToVector3(0));

            using (FollowScope())
            {
                Context.instance.SetPosition(origin);
                yield return Context.instance.Move(Context.Graph, Context.CurrentNode, _arrival.speed);
            }
        }

        private IDisposable FollowScope()
        {
            if (_arrival.follow)
                return Context.FollowBoss(_cameraOffset, false);
            // A dummy disposable keeps the using block in ArrivalRoutine the same when following
            // is turned off.
            return default(SDisposableDummy);
        }

        private void Arrival()
        {
            CoroutineHelper.StartCoroutine(ArrivalRoutine());
        }

        private void DeactivateRoom()
        {
            using (Context.Graph.RevealedRoomsContext.RevealedRooms[0].PoolNodes(out List<Node> nodes))
            using (Context.PoolNodes(out List<Node> bsNodes))
                foreach (Node node in nodes)
                    if (bsNodes.Contains(node))
                        node.Deactivate(false);
        }
    }
}
