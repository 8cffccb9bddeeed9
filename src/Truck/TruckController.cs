/*
 * Drives a truck boss along the direction of the first map exit aligned with it, or toward Bottom
 * when no exit lines up. At each turn end it scans the straight run ahead, up to the movement
 * points, and announces a delayed run-over hit on the first node. The next turn start clears that
 * announcement and drives the run. For each node reached it starts a run-over attack that throws
 * struck characters behind the truck. Hits are timed from per-node arrival estimates so they fire
 * slightly early, while the move runs as a parallel coroutine. Init must run first, because every
 * later step reads the context it builds.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Audio;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.Truck
{
    [CreateAssetMenu(fileName = "TruckController", menuName = "MetalSlug/Bosses/Truck/TruckController")]
    internal class TruckController : BaseBossController
    {
        [SerializeField] private BossModuleSheet _mainModule;
        [SerializeField] private BossContextProvider _contextProvider;
        [SerializeField] private PathPostProcess _pathPostProcess;
        /// <summary>
        /// When assigned, _dropRoom is post-processed at the start of each TurnEnd, before the next
        /// hit is announced.
        /// </summary>
        [SerializeField] private ExitZoneTimerPostProcessor _dropRoom;
        [SerializeField] private WeaponSheet _runOverWeapon;
        /// <summary>
        /// Holds the upcoming path only while TurnEnd asks for the delayed hit, and is cleared
        /// right after.
        /// </summary>
        [SerializeField] private NodeListValue _overrideAoeNodes;
        /// <summary>
        /// Maximum number of nodes the truck advances per turn; the run stops earlier at the first
        /// missing neighbour.
        /// </summary>
        [SerializeField] private int _movementPoints = 5;
        /// <summary>
        /// Used both as the move speed and to turn distances into arrival times, which keeps hits
        /// in step with the motion.
        /// </summary>
        [SerializeField] private float _speed = 1f;
        /// <summary>
        /// Seconds subtracted from each node's arrival time, so the hit fires before the truck
        /// reaches the node.
        /// </summary>
        [SerializeField] private float _attackAnticipation = .3f;
        [SerializeField] private float _delayBeforeLaunch = .3f;
        [SerializeField] private float _launchDuration = .5f;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private BossAudioParameterTable _audioParameterTable;
        [SerializeField] private AudioEvent _moveStart;
        [SerializeField] private AudioEvent _moveEnd;

        private TruckContext Context { get; set; }

        /// <summary>
        /// Builds the shared context first, because GetDirection and every later turn step read
        /// Context.instance and Context.Graph. The truck is then turned to its driving direction,
        /// and nothing is yielded.
        /// </summary>
        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            var truck = boss as TruckInstance;
            Context = _contextProvider.GetContext<TruckContext, TruckInstance, TruckController, BossData>(truck, this, _mainModule);
            EDirection direction = GetDirection();
            truck.SetDirection(tacticMap, direction);
            return null;
        }

        internal override IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            return null;
        }

        internal override IEnumerator Prepare()
        {
            return null;
        }

        /// <summary>
        /// Turn zero only announces the first run-over hit, reusing TurnEnd with the context's
        /// graph and truck.
        /// </summary>
        internal override IEnumerator Turn0()
        {
            return TurnEnd(Context.Graph, Context.instance);
        }

        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            // Drops the hit announced at the previous turn end before the real run-over attacks
            // are made.
            Context.ClearDelayedHits(_runOverWeapon, true);
            EDirection direction = GetDirection();

            using (PoolableList<Node>.Pool(out List<Node> path))
            using (PathContext pathCtx = StaticPooler<PathContext>.Get())
            {
                // The path starts at the truck's node and adds up to _movementPoints nodes in a
                // straight line. For example, with 5 points and 3 nodes before the edge, it holds
                // the current node plus 3.
                pathCtx.path.Nodes.Add(boss.CurrentNode);
                for (int i = 1; i <= _movementPoints; i++)
                {
                    var node = tacticMap.DistantNeighbour(boss.CurrentNode, direction, i);
                    if (node == null)
                        break;
                    pathCtx.path.Nodes.Add(node);
                }

                // When no node lies ahead there is no move, no post-process and no exit check this
                // turn.
                if (pathCtx.Distance <= 0)
                    yield break;

                pathCtx.SetOwner(boss.DummyCharacter);
                pathCtx.SetGraph(tacticMap);
                pathCtx.AddLine(0, pathCtx.path.Nodes.Count - 1, direction);
                pathCtx.SetIgnoreAnimations();

                // MoveToTarget takes only the nodes to enter, so the starting node is dropped from
                // the copy.
                path.AddRange(pathCtx.path.Nodes);
                path.RemoveAt(0);
                yield return MoveToTarget(path);
                // The dummy character is placed on the final node before path post-processing runs
                // on pathCtx.
                boss.DummyCharacter.SetNode(pathCtx.Target);
                yield return _pathPostProcess.PostProcess(pathCtx);
                yield return ExitZone(tacticMap, boss, direction);
            }
        }

        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
        {
            if (_dropRoom.IsNotNull())
            {
                yield return _dropRoom.PostProcess(true);
            }
            
            EDirection direction = GetDirection();
            using (PoolableList<Node>.Pool(out List<Node> path))
            {
                // Same straight scan as TurnStart but without the start node, so index 0 is the
                // first node the truck will enter.
                for (int i = 1; i <= _movementPoints; i++)
                {
                    var node = tacticMap.DistantNeighbour(boss.CurrentNode, direction, i);
                    if (node == null)
                        break;

                    path.Add(node);
                }

                // The weapon area is overridden with the predicted path only for the GetDelayedHit
                // call, which is anchored on the first node.
                _overrideAoeNodes.GetValue.Synchronize(path);
                DelayedHit nextHit = Context.GetDelayedHit(_runOverWeapon, path.SafeGet(0));
                _overrideAoeNodes.Clear();
                yield return Context.AnnounceDelayedHit(nextHit);
            }
        }

        internal override BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = default)
        {
            // The trailing bossData argument is not read; a fresh BossData is built from the
            // instance.
            return new BossData(boss);
        }

        /// <summary>
        /// Walks the exits in FillExits order and takes the first one aligned with the truck's
        /// node, deriving the direction between them; Bottom is the fallback when none is aligned.
        /// </summary>
        private EDirection GetDirection()
        {
            using (PoolableList<Node>.Pool(out List<Node> path))
            {
                TruckInstance truck = Context.instance;
                Context.Graph.FillExits(path);
                foreach (var node in path)
                {
                    if (node.IsAligned(truck.CurrentNode) == false)
                        continue;

                    return node.DirectionFromNotAligned(truck.CurrentNode);
                }
            }

            return EDirection.Bottom;
        }

        /// <summary>
        /// Runs the move and the run-over timing side by side. Move is started as its own coroutine
        /// and RunOverUnits is awaited here; the move is then awaited so both have finished. The
        /// path must not be empty.
        /// </summary>
        private IEnumerator MoveToTarget(List<Node> path)
        {
            WaitForRentetorCoroutine move = CoroutineHelper.StartCoroutine(Move(path.Last()));
            yield return RunOverUnits(path);
            yield return move;
        }

        private IEnumerator Move(Node target)
        {
            TruckInstance boss = Context.instance;
            using (PoolableDictionary<string, float>.Pool(out Dictionary<string, float> sfxParams))
            {
                _audioParameterTable.Fill(boss, sfxParams);
                _audioPlayer.Play(_moveStart, boss.transform, default, 0, sfxParams);
                yield return boss.Move(Context.Graph, target, _speed);
                _audioPlayer.Play(_moveEnd, boss.transform, default, 0, sfxParams);
            }
        }

        private IEnumerator RunOverUnits(List<Node> path)
        {
            TruckInstance boss = Context.instance;
            float time = 0;
            int index = 0;
            // Struck units are thrown by the larger footprint side, so they clear the truck's
            // whole length; for example, a 2x4 patron gives 4.
            Vector2Int truckSize = boss.Sheet.GetPatron().Size;
            int truckLength = Mathf.Max(truckSize.x, truckSize.y);
            EDirection direction = NodeExtensions.DirectionTo(boss.CurrentNode, path[0]);

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            using (PoolableList<AttackContext>.Pool(out List<AttackContext> attacks))
            using (PoolableDictionary<Node, float>.Pool(out Dictionary<Node, float> nodeReachTimes))
            {
                // Arrival times are measured from the node the truck stands on now, once, before
                // any waiting.
                ComputeETAs(boss, path, nodeReachTimes);

                while (index < path.Count)
                {
                    Node currentNode = path[index];
                    // Waits only for the gap since the previous node. For example, arrival times
                    // of 0.7 and 1.7 give waits of 0.7 and then 1.0.
                    float waitTime = nodeReachTimes[currentNode] - time;
                    yield return new RentetorWaitForSeconds(waitTime);
                    time = nodeReachTimes[currentNode];
                    AttackContext ctx = GetRunOverAttack(currentNode);
                    ++index;
                    // Each attack plays in its own coroutine, so the timing loop keeps pace with
                    // the truck.
                    if (ctx != null)
                    {
                        attacks.Add(ctx);
                        WaitForRentetorCoroutine routine = CoroutineHelper.StartCoroutine(PlayAttack(ctx, truckLength, direction));
                        routines.Add(routine);
                    }
                }

                // Waits for the move to put the truck on the last node before the attacks are
                // resolved.
                while (boss.CurrentNode != path.Last())
                {
                    yield return null;
                }

                // All attack and launch routines finish before the attacks are post-processed
                // together and their contexts freed.
                yield return CoroutineHelper.WaitForRoutines(routines);
                yield return Context.PostProcessAttacks(attacks);
                attacks.FreeAndClear();
            }
        }

        /// <summary>
        /// Arrival time per node is straight-line distance over _speed minus _attackAnticipation.
        /// For example, a node 3 units away at speed 1 gets 3 - 0.3 = 2.7 s.
        /// </summary>
        private void ComputeETAs(BossInstance boss, List<Node> path, Dictionary<Node, float> nodeReachTimes)
        {
            foreach (Node node in path)
            {
                float distance = Vector3.Distance(boss.CurrentNode.Position, node.Position);
                float nodeReachTime = distance / _speed;
                nodeReachTimes[node] = nodeReachTime - _attackAnticipation;
            }
        }

        /// <summary>
        /// Removes the truck from every hit's targets and damages so the run-over never strikes the
        /// truck itself. If the targets context then reports no targets, the context is disposed
        /// and null is returned, so no attack starts on that node.
        /// </summary>
        private AttackContext GetRunOverAttack(Node currentNode)
        {
            AttackContext ctx = Context.GetAttack(_runOverWeapon, currentNode);
            if (ctx.TargetsContext.TryGetTarget(Context.instance, out Target bossTarget))
            {
                foreach (HitContext hitCtx in ctx.Hits)
                {
                    hitCtx.Targets.Remove(bossTarget);
                    hitCtx.Damages.SafeRemove(bossTarget);
                }
            }

            if (ctx.TargetsContext.GetTargetsCount() <= 0)
            {
                ctx.Dispose();
                return null;
            }

            return ctx;
        }

        private IEnumerator PlayAttack(AttackContext attack, int truckLength, EDirection direction)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                // The attack runs alongside the launches; all of them are collected in routines
                // and awaited together.
                Context.attackManager.Attack(attack).StartAndAddRoutine(routines);
                CharacterInstance character = null;
                using (TargetList targets = attack.TargetsContext.GetPoolableTargetList())
                {
                    foreach (Target target in targets)
                    {
                        // Only character targets are thrown; other targets still take the attack.
                        if (!target.TryGetCharacterTarget(ref character))
                            continue;

                        // Each character hit is thrown backwards by the truck's length, so it
                        // lands behind the truck. The landing node may be null near the map edge:
                        // a unit with none is not thrown.
                        Node node = attack.Graph.DistantNeighbour(character.CurrentNode, direction.Reverse(), truckLength);
                        if (node == null)
                            continue;
                        routines.StartAndAddRoutine(LaunchUnit(character, node));
                    }
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        /// <summary>
        /// The unit is moved visually first and is given its new node only after it lands.
        /// </summary>
        private IEnumerator LaunchUnit(CharacterInstance unit, Node target)
        {
            yield return new RentetorWaitForSeconds(_delayBeforeLaunch);
            yield return unit.transform.LerpPosition(_launchDuration, target.ElevatedPosition);
            unit.SetNode(target);
        }

        /// <summary>
        /// Forces a reveal toward the driving direction once any node the truck occupies is an
        /// exit. This is not an iterator, so the pooled lists are released when the check returns,
        /// and only the ForceReveal routine is handed back.
        /// </summary>
        private IEnumerator ExitZone(TacticMapGraph tacticMap, BossInstance boss, EDirection direction)
        {
            using (PoolableList<Node>.Pool(out List<Node> exits))
            using (boss.PoolNodes(tacticMap, out List<Node> trailer))
            {
                tacticMap.FillExits(exits);
                if (trailer.ContainsAny(exits) == false)
                    return null;

                return Context.flow.ForceReveal(direction, true, true);
            }
        }

        /// <summary>
        /// Closes the generic BossContext over the truck types; Init obtains it from
        /// _contextProvider.
        /// </summary>
        public class TruckContext : BossContext<TruckInstance, TruckController, BossData>
        {
        }
    }
}
