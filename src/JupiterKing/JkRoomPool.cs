/*
 * Defines the parts that each Jupiter King phase is built from: attack and move modules that share
 * a JkContext, choice structs that pair a name with coroutine factories, and a phase controller
 * base. The generic controller joins one move module and one attack module and runs the turn
 * cycle. Turn0 prepares the first attack, TurnStart performs the prepared attack, and TurnEnd
 * moves and then prepares the next one, so every perform follows a prepare. The Pool methods lend
 * pooled lists that are valid only until the returned handle is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    /// <summary>
    /// Context is assigned through the phase controller's SetContext, together with the move
    /// module's Context.
    /// </summary>
    public abstract class JkAttack
    {
        public JkContext Context { get; set; }

        public abstract IEnumerator Prepare();
        public abstract IEnumerator Perform();
        public abstract IEnumerator Repick();
        public abstract IEnumerator CleanAttack();

        public abstract void FillAttacks(List<SAttackChoice> attacks);
    }

    [Serializable]
    public class JupiterKingRoomPool
    {
        public RoomHandle baseRoom;
        public MissionRoomPool eligibleConnections;
    }

    public abstract class JkMove
    {
        public JkContext Context { get; set; }

        public abstract IEnumerator Move();
        public abstract void FillMoveTargets(List<SMoveChoice> targets);

        protected virtual IEnumerator Spawn(TacticMapRoom from, MissionRoomPool fromPool, MissionRoomPool pool, EDirection direction = EDirection.NORTH, bool dropTilemaps = true)
        {
            return Context.Spawn(from, fromPool, pool, direction, dropTilemaps);
        }
        protected virtual IEnumerator Spawn(TacticMapRoom from, MissionRoomPool fromPool, List<RoomHandle> pool, EDirection direction = EDirection.NORTH, bool dropTilemaps = true)
        {
            return Context.Spawn(from, fromPool, pool, direction, dropTilemaps);
        }

        /// <summary>
        /// Looks for entries whose base room id matches room2Id. For each one it takes that entry's
        /// eligible connections that are also in targetRoomPool and returns the first result that
        /// is not empty. If no entry gives a result, it falls back to the whole fallback pool. The
        /// out list belongs to the returned pool handle, so the caller must keep it only until that
        /// handle is disposed.
        /// </summary>
        public PoolableList<RoomHandle> PoolEligibleP1P3Connections(string room2Id, List<JupiterKingRoomPool> room2Pools, MissionRoomPool targetRoomPool, MissionRoomPool fallback, out List<RoomHandle> eligibleConnections)
        {
            var pool = PoolableList<RoomHandle>.Pool(out eligibleConnections);

            foreach (var room2Pool in room2Pools)
            {
                if (room2Pool.baseRoom.Id == room2Id)
                {
                    eligibleConnections.Synchronize(room2Pool.eligibleConnections.pool);
                    eligibleConnections.IntersectWith(targetRoomPool.pool);
                    if (!eligibleConnections.IsNullOrEmpty()) return pool;
                    // Cleared so that the next matching entry, or the fallback, starts from an
                    // empty list.
                    eligibleConnections.Clear();
                }
            }
            eligibleConnections.Synchronize(fallback.pool);

            return pool;
        }
        /// <summary>
        /// Uses the first entry matching room1Id and the first matching room3Id, keeps only the
        /// rooms eligible for both, and falls back to the whole fallback pool when none are shared.
        /// </summary>
        public PoolableList<RoomHandle> PoolEligibleP1P3Connections(string room1Id, List<JupiterKingRoomPool> room1Pools, string room3Id, List<JupiterKingRoomPool> room3Pools, MissionRoomPool fallback, out List<RoomHandle> eligibleConnections)
        {
            var pool = PoolableList<RoomHandle>.Pool(out eligibleConnections);
            MissionRoomPool room1Pool = null;
            MissionRoomPool room3Pool = null;

            foreach (var room1 in room1Pools)
            {
                if (room1.baseRoom.Id == room1Id)
                {
                    room1Pool = room1.eligibleConnections;
                    break;
                }
            }
            foreach (var room3 in room3Pools)
            {
                if (room3.baseRoom.Id == room3Id)
                {
                    room3Pool = room3.eligibleConnections;
                    break;
                }
            }

            eligibleConnections.Synchronize(room1Pool.pool);
            eligibleConnections.IntersectWith(room3Pool.pool);
            if (eligibleConnections.IsNullOrEmpty())
                eligibleConnections.Synchronize(fallback.pool);

            return pool;
        }
    }

    /// <summary>
    /// perform is a factory, so the move's coroutine is only created when the choice is actually
    /// taken.
    /// </summary>
    public struct SMoveChoice
    {
        public string name;
        public Func<IEnumerator> perform;

        public SMoveChoice(string name, Func<IEnumerator> perform)
        {
            this.name = name;
            this.perform = perform;
        }
    }

    /// <summary>
    /// Preparing and performing are kept as separate factories, so they can be started
    /// independently, as the admin window's Prepare and Perform buttons do.
    /// </summary>
    public struct SAttackChoice
    {
        public string name;
        public Func<IEnumerator> prepare;
        public Func<IEnumerator> perform;

        public SAttackChoice(string name, Func<IEnumerator> prepare, Func<IEnumerator> perform)
        {
            this.name = name;
            this.prepare = prepare;
            this.perform = perform;
        }
    }

    public abstract class JkPhaseController
    {
        public abstract MissionSheet Mission { get; }
        public abstract UnityEngine.Vector2 CameraOffset { get; }

        public abstract void SetContext(JkContext context);

        public abstract IEnumerator Restore();
        public abstract IEnumerator Init();
        public abstract IEnumerator Turn0();
        public abstract IEnumerator TurnStart();
        public abstract IEnumerator TurnEnd();

        public abstract IEnumerator ForceMove();
        public abstract PoolableList<SMoveChoice> PoolMoveTargets(out List<SMoveChoice> targets);

        public abstract IEnumerator CleanAttack();
        public abstract IEnumerator RepickAttack();
        public abstract PoolableList<SAttackChoice> PoolAttacks(out List<SAttackChoice> attacks);

        public abstract SExtraControls GetExtraControls();
    }
    /// <summary>
    /// Each concrete phase supplies its own move and attack module types, which are serialized on
    /// the controller.
    /// </summary>
    public abstract class JkPhaseController<Move, Attack> : JkPhaseController
        where Move : JkMove
        where Attack : JkAttack
    {
        [UnityEngine.SerializeField] private MissionSheet _mission;
        [UnityEngine.SerializeField] private UnityEngine.Vector2 _cameraOffset;
        [UnityEngine.SerializeField] protected Move _move;
        [UnityEngine.SerializeField] protected Attack _attack;

        public override MissionSheet Mission => _mission;
        public override UnityEngine.Vector2 CameraOffset => _cameraOffset;

        public Move MoveModule => _move;
        public Attack AttackModule => _attack;
        /// <summary>
        /// Read from the move module, so it is null until SetContext has run.
        /// </summary>
        public JkContext Context => _move.Context;

        #region New controller

        public override void SetContext(JkContext context)
        {
            _move.Context = context;
            _attack.Context = context;
        }

        #endregion New controller

        #region Phase switch

        /// <summary>
        /// Both Restore and Init return no routine here, and derived phases override them when a
        /// phase switch needs work.
        /// </summary>
        public override IEnumerator Restore()
        {
            return null;
        }
        public override IEnumerator Init()
        {
            return null;
        }

        #endregion Phase switch

        #region Turn

        public override IEnumerator Turn0()
        {
            return _attack.Prepare();
        }

        public override IEnumerator TurnStart()
        {
            yield return _attack.Perform();
        }

        /// <summary>
        /// Moving comes before preparing, so the next attack is prepared from the boss's new
        /// position.
        /// </summary>
        public override IEnumerator TurnEnd()
        {
            yield return _move.Move();
            yield return _attack.Prepare();
        }

        #endregion Turn

        #region Move/Attack

        /// <summary>
        /// The pending attack is cleaned up before the forced move, so a prepared attack does not
        /// remain after the boss relocates.
        /// </summary>
        public override IEnumerator ForceMove()
        {
            yield return _attack.CleanAttack();
            yield return _move.Move();
        }

        /// <summary>
        /// The caller owns the returned pool and must dispose it. The targets list is filled by the
        /// move module and is valid only until that disposal.
        /// </summary>
        public override PoolableList<SMoveChoice> PoolMoveTargets(out List<SMoveChoice> targets)
        {
            var pool = PoolableList<SMoveChoice>.Pool(out targets);
            _move.FillMoveTargets(targets);
            return pool;
        }

        public override IEnumerator CleanAttack()
        {
            return _attack.CleanAttack();
        }

        public override IEnumerator RepickAttack()
        {
            return _attack.Repick();
        }

        public override PoolableList<SAttackChoice> PoolAttacks(out List<SAttackChoice> attacks)
        {
            var pool = PoolableList<SAttackChoice>.Pool(out attacks);
            _attack.FillAttacks(attacks);
            return pool;
        }

        #endregion Move/Attack

        #region Debug

        /// <summary>
        /// Returns an empty struct, which the admin window treats as having no extra controls.
        /// </summary>
        public override SExtraControls GetExtraControls()
        {
            return default(SExtraControls);
        }

        #endregion Debug
    }
}
