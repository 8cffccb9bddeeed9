/*
 * Scriptable controller for the Dragon Nosuke boss that drives a three-turn cycle. Init builds the
 * shared DnContext and hands it to the attack, drone and room-fall modules. It also records three
 * position slots: five nodes north, the start node, and five nodes south. Restore swaps in saved
 * data and places a boss that has no node, and Save writes the context data back. At each turn
 * start and end the camera focuses on the boss, and Turn picks the phase from flow.Turns modulo 3.
 * Phase 0 may crush and spawn drones, then picks and delays attack 1. Phase 1 performs attack 1
 * and delays attack 2. Phase 2 performs attack 2 and prepares the crush.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
    [CreateAssetMenu(fileName = "DragonNosukeController", menuName = "MetalSlug/Bosses/DragonNosuke/DragonNosukeController")]
    public class DragonNosukeController : BaseBossController
    {
        [SerializeField] BossModuleSheet _mainModule;
        [SerializeField] BossContextProvider _contextProvider;
        [SerializeField] Vector2 _cameraFocusOffset;
        [SerializeField] Vector2 _cameraMoveOffset;
        [SerializeField] DnAttack _attack;
        [SerializeField] DnDronesSpawn _drones;
        [SerializeField] DnRoomFall _roomFall;
        [SerializeField] float _delayBeforePlay = 0.5f;

        /// <summary>
        /// Assigned in Init. Restore, Save and every turn method read it, so Init must run first.
        /// </summary>
        private DnContext Context { get; set; }

        public Vector2 CameraFocusOffset => _cameraFocusOffset;
        public Vector2 CameraMoveOffset => _cameraMoveOffset;

        public DnAttack Attack => _attack;
        public DnRoomFall RoomFall => _roomFall;

        public DragonNosukeInstance Instance => Context?.instance;

        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            DragonNosukeInstance instance = boss as DragonNosukeInstance;
            Context = _contextProvider.GetContext<DnContext, DragonNosukeInstance, DragonNosukeController, DragonNosukeData>(instance, this, _mainModule);

            _attack.Context = Context;
            _drones.Context = Context;
            _roomFall.Context = Context;

            instance.SetDirection(EDirection.WEST);
            Node currentNode = instance.CurrentNode;
            // Slot order is fixed: 0 north, 1 the current node, 2 south. This matches the index
            // contract of DnContext.GetValidPosition.
            Node north = Context.Graph.DistantNeighbour(currentNode, EDirection.NORTH, 5);
            Node south = Context.Graph.DistantNeighbour(currentNode, EDirection.SOUTH, 5);

            Context.saveableData.validPositions = new NullableNode[3];
            Context.saveableData.validPositions[0] = new NullableNode(north);
            Context.saveableData.validPositions[1] = new NullableNode(currentNode);
            Context.saveableData.validPositions[2] = new NullableNode(south);

            // Hides the room-fall visuals for the room the boss starts in.
            _roomFall.Hide(room);

            yield break;
        }

        internal override IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            // Replaces the data built by Init, position slots included, with the saved copy.
            Context.saveableData = data.dragonNosuke;

            // Room-fall visuals are hidden again in every revealed room of the restored map.
            foreach (TacticMapRoom room in Context.Graph.RevealedRoomsContext.RevealedRooms)
                _roomFall.Hide(room);

            // A boss restored without a node is moved to a random saved slot. If no slot resolves,
            // it stays unplaced and only the error is logged.
            if (Context.CurrentNode == null)
            {
                Node node = Context.GetRandomNextMove();
                Debug.LogError($"No node for Dragon Nosuke on restore! Set node: {node}");

                if (node != null)
                {
                    Context.instance.SetNode(node);
                    Context.instance.SetPosition(node.ElevatedPosition);
                }
            }

            yield return Context.Focus();
        }

        internal override IEnumerator Prepare()
        {
            return null;
        }

        /// <summary>
        /// The opening turn plays the whole phase-0 sequence.
        /// </summary>
        internal override IEnumerator Turn0() => Turn1();

        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            yield return Focus();
            yield return Turn(true);
        }
        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
        {
            yield return Focus();
            yield return Turn(false);
        }

        /// <summary>
        /// The incoming bossData is not used. A new BossData built from the boss carries this
        /// boss's saved data.
        /// </summary>
        internal override BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = new BossData())
        {
            return new BossData(boss)
            {
                dragonNosuke = Context.saveableData,
            };
        }

        private IEnumerator Turn(bool turnStart)
        {
            // For example, Turns = 4 gives 4 % 3 = 1, which performs attack 1 at turn start and
            // delays attack 2 at turn end. A negative count gives a negative remainder, which the
            // default branch maps to phase 0.
            switch (Context.Turns % 3)
            {
                case 0:
                    return turnStart ? Turn1Start() : Turn1End();

                case 1:
                    return turnStart ? Turn2Start() : Turn2End();

                case 2:
                    return turnStart ? Turn3Start() : Turn3End();

                default: return turnStart ? Turn1Start() : Turn1End();
            }
        }

        /// <summary>
        /// Runs a whole phase-0 turn, focus included. Turn0 and the admin tool call it outside the
        /// start/end split.
        /// </summary>
        internal IEnumerator Turn1()
        {
            yield return Focus();
            yield return Turn1Start();
            yield return Turn1End();
        }

        private IEnumerator Turn1Start()
        {
            // The crush happens only once more than one room is revealed, and drones spawn only
            // after turn 1.
            if (Context.Graph.RevealedRoomsContext.RevealedRooms.Count > 1)
                yield return _attack.CrushPerform();

            if (Context.Turns > 1)
                yield return SpawnDrones();
        }
        private IEnumerator Turn1End()
        {
            _attack.PickAttacks();
            yield return _attack.DelayedAttack1();

            // Runs only after the delayed attack 1 coroutine has finished.
            _roomFall.ClearReserve();
        }
        internal IEnumerator Turn2()
        {
            yield return Focus();
            yield return Turn2Start();
            yield return Turn2End();
        }
        private IEnumerator Turn2Start()
        {
            return _attack.PerformAttack1();
        }
        private IEnumerator Turn2End()
        {
            return _attack.DelayedAttack2();
        }
        internal IEnumerator Turn3()
        {
            yield return Focus();
            yield return Turn3Start();
            yield return Turn3End();
        }
        private IEnumerator Turn3Start()
        {
            return _attack.PerformAttack2();
        }
        private IEnumerator Turn3End()
        {
            return _attack.CrushPrepare();
        }

        internal IEnumerator SpawnDrones()
        {
            return _drones.SpawnDrones();
        }

        internal IEnumerator MoveRandom()
        {
            return _attack.MoveRandom();
        }

        public void GetAttacks(out string attack1, out string attack2)
        {
            attack1 = Context.saveableData.weapon1;
            attack2 = Context.saveableData.weapon2;
        }

        public void PickAttacks()
        {
            _attack.PickAttacks();
        }

        public IEnumerator Focus() => Focus(CameraFocusOffset);
        /// <summary>
        /// The Vector2 overload passes its offset with z = 0. After the camera reaches the boss,
        /// the routine waits _delayBeforePlay before any action plays.
        /// </summary>
        public IEnumerator Focus(Vector3 offset)
        {
            yield return Context.flow.FocusBoss(offset);
            yield return new RentetorWaitForSeconds(_delayBeforePlay);
        }
    }
}
