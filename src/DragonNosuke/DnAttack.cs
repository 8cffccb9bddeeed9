/*
 * Picks, announces and runs the DragonNosuke boss's attacks, and moves the boss between positions
 * on the tactic map. PickAttacks draws two weapon configs by weight and stores their weapon ids in
 * Context.saveableData. DelayedAttack1/2 later turn a stored id into a prepare coroutine, which
 * clears earlier delayed hits and announces new ones. PerformAttack1/2 turn it into a perform
 * coroutine, which clears those announcements, runs the attacks and usually ends with a move.
 * PoolAttacks exposes all four prepare/perform pairs, Crush included, as named choices, and every
 * coroutine reads and writes the shared Context, which must be assigned first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using UnityEngine;
using UnityEngine.Serialization;
using EDirection = Rentetor.MetalSlug.Pathfinding.EDirection;
using Object = UnityEngine.Object;
using Random = Rentetor.Tools.RandomHelper;
using Fx = Rentetor.MetalSlug.Fx;
using Attack = Rentetor.MetalSlug.TacticMap.Attack;

namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
    /// <summary>
    /// DnAttack is a scriptable object handling DragonNosuke attacks (serialized fields), prepares, performs, and AI.
    /// </summary>
    public class DnAttack : RentetorScriptableObject
    {
        #region SD & Variables

        /// <summary>
        /// One candidate in the weighted draw: weightAttack1 weighs this weapon for the first pick
        /// and weightAttack2 for the second, so a weapon can be common as a first attack yet rare
        /// as a second.
        /// </summary>
        [Serializable]
        private class AttackConfig
        {
            public WeaponSheet weapon;
            public int weightAttack1 = 1;
            public int weightAttack2 = 1;

            /// <summary>
            /// Static, so shared by every config; ComputeTotalWeights overwrites both with sums
            /// over the current _configs, and the label properties render them as a denominator
            /// such as "/10".
            /// </summary>
            public static int TotalWeight1 = 10;
            public static int TotalWeight2 = 10;
            private static string TotalWeight1Label => "/" + TotalWeight1;
            private static string TotalWeight2Label => "/" + TotalWeight2;
        }

        [Serializable]
        private class FlamethrowerConfig
        {
            public WeaponSheet weapon;

            /// <summary>
            /// x is the low bound and y the high bound of the fill count drawn in
            /// FlamethrowerPrepare.
            /// </summary>
            public Vector2Int attacksCount = new Vector2Int(3, 5);

            // SFX
            public AudioEvent sfxCannonStart;
            public AudioEvent sfxCannonShoot;
            public AudioEvent sfxCannonImpact;

            // FX
            public FxSortHandle impact;
        }

        [Serializable]
        private class GatlingClocheConfig
        {
            /// <summary>
            /// Passed with the weapon to GetStatusHits when the Cloche is announced;
            /// CleanDelayedHits removes it from the context before every later prepare or perform.
            /// </summary>
            public Status status;
            public WeaponSheet weapon;
            public FxSortHandle impact;

            /// <summary>
            /// Number of targets requested from GetStatusHits for one Cloche attack.
            /// </summary>
            public int targetsCount = 2;
            public String feedback = "Target";
        }

        /// <summary>
        /// MoveTo uses the full duration when the boss-to-target distance is above 5 and the mid
        /// duration otherwise; any duration above 1 also plays _sfxMoveBis.
        /// </summary>
        [SerializeField] private float _fullWalkDuration = 2f;
        [SerializeField] private float _midWalkDuration = 1f;
        /// <summary>
        /// When true, PickAttackConfigs removes the first pick from its pooled copy before the
        /// second draw, so both draws cannot return the same config entry.
        /// </summary>
        [SerializeField] private bool  _cannotPickSameAttackTwice = true;

        [Serializable]
        private class GatlingWalkConfig
        {
            public FxSortHandle impact;
            public WeaponSheet weapon;

            /// <summary>
            /// Frame range drawn per node in GatlingFXs as the wait before the next FX spawn.
            /// </summary>
            [Header("FXs")] public Vector2Int fxDelay;
            public List<FxSortHandle> fxs;

            public int zonesCount = 3;
            /// <summary>
            /// How many announced walk hits ExcludeHits drops: the FullWalk range applies when the
            /// distance to the destination is above 5, the MidWalk range otherwise, so the defaults
            /// drop 2 hits on a long walk and 1 on a short one.
            /// </summary>
            public Vector2Int z2ColumnsToExcludeFullWalk = new Vector2Int(2, 2);
            public Vector2Int z2ColumnsToExcludeMidWalk = new Vector2Int(1, 1);
            /// <summary>
            /// Weights handed to BossAttackHelper.SortByMaluses; the hits that end up at the tail
            /// after sorting are the ones ExcludeHits frees.
            /// </summary>
            public SMalusWeights malusWeights = new SMalusWeights(1, 0);
            /// <summary>
            /// Row range of the centre zone; IsCenterZone accepts only nodes in column
            /// z2XCoordinate with a row inside it, and IsValidWalk uses the same column.
            /// </summary>
            public Vector2Int z2YCoordinates = new Vector2Int(5, 9);
            public int z2XCoordinate = 5;
            /// <summary>
            /// Frames waited between starting two consecutive walk attacks in
            /// GatlinkgWalkPerformAttacks.
            /// </summary>
            public int delayBetweenAttacks = 2;
        }

        [Serializable]
        private class CrushConfig
        {
            public bool randomize;
            public WeaponSheet weapon;
            /// <summary>
            /// Weights passed to BossAttackHelper.GetHit when choosing the crush landing hit.
            /// </summary>
            public SMalusWeights malusWeights = new SMalusWeights(1, 0);

            // SFX
            public AudioEvent sfxStart;

            // FX
            public Fx.FxHandle impact;
            /// <summary>
            /// crushLayer is applied on the jump onto the crush target and baseLayer on the jump
            /// back out; JumpTo converts the layer name to an id.
            /// </summary>
            public SortingOrder baseLayer;
            public SortingOrder crushLayer;
            /// <summary>
            /// loopFramesDuration is the wait in crushLoop before crushEnd, fallFramesDuration the
            /// frame count handed to the fall motion, and fallFramesBeforeBreak is counted from the
            /// start of the fall coroutine, not from its end.
            /// </summary>
            public int loopFramesDuration = 5;
            public int fallFramesDuration = 6;
            public int fallFramesBeforeBreak = 10;

            // Prepare
            public AudioEvent sfxPrepare;
            /// <summary>
            /// Played as the last step of CrushPrepare, after the room fall is prepared.
            /// </summary>
            public BossMargaretReaction reaction;
        }

        /// <summary>
        /// Pairs a sorting layer name with an order inside that layer; JumpTo resolves the name
        /// with SortingLayer.NameToID and passes both to the boss instance.
        /// </summary>
        [Serializable]
        public class SortingOrder
        {
            public string sortingLayer;
            public int sortingOrder = 1;

            /// <summary>
            /// Yields the name of every sorting layer in the project, in SortingLayer.layers order.
            /// </summary>
            private IEnumerable<string> GetLayers()
            {
                foreach (SortingLayer layer in SortingLayer.layers)
                {
                    yield return layer.name;
                }
            }
        }

        /// <summary>
        /// Candidates for PickAttackConfigs; the weapon UniqueId of each entry is what Prepare and
        /// Perform compare against the flamethrower, cloche and walk configs.
        /// </summary>
        [SerializeField] private List<AttackConfig>    _configs;
        [SerializeField] private FlamethrowerConfig    _flamethrower;
        [SerializeField] private GatlingClocheConfig   _gatlingClocheConfig;
        [SerializeField] private GatlingWalkConfig     _gatlingWalkConfig;
        [SerializeField] private AudioEvent            _sfxGatlingStart;
        [SerializeField] private AudioEvent            _sfxGatlingLoop;
        [SerializeField] private AudioEvent            _sfxGatlingStop;
        [SerializeField] private CrushConfig           _crushConfig;
        [SerializeField] private AudioEvent            _sfxMove;
        [SerializeField] private AudioEvent            _sfxMoveBis;

        /// <summary>
        /// Shared runtime state (graph, boss instance, audio, saved data, controllers); it is set
        /// from outside and read by every coroutine here.
        /// </summary>
        internal DnContext Context { get; set; }

        #endregion

        #region Attacks

        /// <summary>
        /// Only the weapon ids are saved, so the choice persists in saveableData and the
        /// Delayed/Perform pairs resolve it later by id; a config without a weapon stores null.
        /// </summary>
        public void PickAttacks()
        {
            PickAttackConfigs(out AttackConfig attack1, out AttackConfig attack2);

            Context.saveableData.weapon1 = attack1.weapon?.UniqueId;
            Context.saveableData.weapon2 = attack2.weapon?.UniqueId;
        }

        /// <summary>
        /// Returns the coroutine without starting it; the caller drives it, and it is null when the
        /// stored id matches none of the three branches in Prepare.
        /// </summary>
        public IEnumerator DelayedAttack1()
        {
            return Prepare(Context.saveableData.weapon1);
        }

        public IEnumerator PerformAttack1()
        {
            return Perform(Context.saveableData.weapon1);
        }

        public IEnumerator DelayedAttack2()
        {
            return Prepare(Context.saveableData.weapon2);
        }

        public IEnumerator PerformAttack2()
        {
            return Perform(Context.saveableData.weapon2);
        }

        /// <summary>
        /// Returns the pool handle that owns the list, so the caller must dispose it to give the
        /// list back; Crush appears here but has no branch in Prepare or Perform.
        /// </summary>
        public PoolableList<SAttackChoice> PoolAttacks(out List<SAttackChoice> attacks)
        {
            var pool = PoolableList<SAttackChoice>.Pool(out attacks);

            attacks.Add(new SAttackChoice("Crush", CrushPrepare, CrushPerform));
            attacks.Add(new SAttackChoice("Flamethrower", FlamethrowerPrepare, FlamethrowerPerform));
            attacks.Add(new SAttackChoice("Gatling Cloche", GatlingClochePrepare, GatlingClochePerform));
            attacks.Add(new SAttackChoice("Gatling Walk", GatlingWalkPrepare, GatlingWalkPerform));

            return pool;
        }

        /// <summary>
        /// Works on a pooled copy of _configs, so removing attack1 never changes the serialized
        /// list; each draw is weighted by the selector given, weightAttack1 first and weightAttack2
        /// second.
        /// </summary>
        private void PickAttackConfigs(out AttackConfig attack1, out AttackConfig attack2)
        {
            using (_configs.Pool(out var poolConfigs))
            {
                attack1 = poolConfigs.Random(c => c.weightAttack1);
                if (_cannotPickSameAttackTwice) poolConfigs.Remove(attack1);
                attack2 = poolConfigs.Random(c => c.weightAttack2);
            }
        }

        /// <summary>
        /// Checks run in the order flamethrower, cloche, walk and the first match wins, so an id
        /// shared by two configs resolves to the earlier one.
        /// </summary>
        private IEnumerator Prepare(String weapon)
        {
            if (weapon == _flamethrower.weapon.UniqueId) return FlamethrowerPrepare();
            if (weapon == _gatlingClocheConfig.weapon.UniqueId) return GatlingClochePrepare();
            if (weapon == _gatlingWalkConfig.weapon.UniqueId) return GatlingWalkPrepare();

            return null;
        }

        /// <summary>
        /// Same matching order as Prepare; an unmatched or null id returns null instead of a
        /// coroutine.
        /// </summary>
        private IEnumerator Perform(String weapon)
        {
            if (weapon == _flamethrower.weapon.UniqueId) return FlamethrowerPerform();
            if (weapon == _gatlingClocheConfig.weapon.UniqueId) return GatlingClochePerform();
            if (weapon == _gatlingWalkConfig.weapon.UniqueId) return GatlingWalkPerform();

            return null;
        }

        /// <summary>
        /// Runs at the start of each prepare and perform. It drops announced delayed hits, removes
        /// the Cloche status and redraws the graph view, so stale markers vanish before new ones
        /// appear, then yields one frame.
        /// </summary>
        private IEnumerator CleanDelayedHits()
        {
            Context.ClearDelayedHits();
            Context.RemoveStatus(_gatlingClocheConfig.status);
            Context.Graph.RedrawView();

            yield return null;
        }

        #region Flamethrower

        public IEnumerator FlamethrowerPrepare()
        {
            yield return CleanDelayedHits();

            // The area comes from a random next move's node: the first range spans 0 to node.x−1
            // and the second spans node.y−1 to node.y+1, so a node at (4,6) gives 0..3 and 5..7.
            var node = Context.GetRandomNextMove().Coordinates;
            var rFx = new Vector2Int(0, node.x - 1);
            var rAttacks = new Vector2Int(node.y - 1, node.y + 1);
            // The attack count comes from attacksCount (3 to 5 by default). The true flag is
            // passed as the range's inclusivity setting.
            var attackCount = Random.RandomRange(_flamethrower.attacksCount, true);
            // Bounds of the context's nodes; fxAround then covers columns 0 up to one left of
            // bounds.x, across rows 0 to 100.
            using var poolBefore = Context.PoolNodes(out var nodesBefore);
            var bounds = default(BoundsInt);
            using var poolBounds = nodesBefore.GetBounds(ref bounds);
            using var poolFx = Context.Graph.PoolNodesCoordinatesRange(new Vector2Int(0, bounds.x - 1), new Vector2Int(0, 100), out var fxAround);
            using var poolAttacks = Context.Graph.PoolNodesCoordinatesRange(rFx, rAttacks, out var attacksAround);
            using var poolDelayedHits = PoolableList<Attack.DelayedHit>.Pool(out var hits);
            // One fill over the narrow area, then attackCount fills over the wider one; both
            // append to the same hits list, which is announced only after the cannon animations.
            yield return BossAttackHelper.FillHitsForeachTime(Context, _flamethrower.weapon, 1, attacksAround, hits);
            yield return BossAttackHelper.FillHitsForeachTime(Context, _flamethrower.weapon, attackCount, fxAround,
                hits);

            Context.audioPlayer.SafePlay(_flamethrower.sfxCannonStart);
            yield return Context.PlayAnim("cannonStart");

            Context.audioPlayer.SafePlay(_flamethrower.sfxCannonShoot);
            yield return CoroutineHelper.StartCoroutine(Context.PlayAnim("cannonShot"));

            yield return Context.aiController.AnnounceDelayedHits(Context.Graph, hits);
        }

        /// <summary>
        /// The move target is chosen before attacking, from the valid positions minus the current
        /// node, so it reflects the board as it was announced; the move runs after both pools are
        /// disposed, with a random next move when no aligned position exists.
        /// </summary>
        public IEnumerator FlamethrowerPerform()
        {
            // Move
            Node moveTarget;
            using (Context.PoolAttacks(_flamethrower.weapon, out var attacks))
            using (Context.PoolValidPositions(out var validPositions))
            {
                yield return CleanDelayedHits();
                validPositions.Remove(Context.CurrentNode);
                moveTarget = GetFlamethrowerMoveTarget(attacks, validPositions);
                yield return FlamethrowerPerform(attacks);
            }

            moveTarget ??= Context.GetRandomNextMove();
            yield return MoveTo(moveTarget);
        }

        /// <summary>
        /// The outer loop runs over attacks, so the earliest attack with any aligned position
        /// decides, and within it the first aligned position in list order wins.
        /// </summary>
        private Node GetFlamethrowerMoveTarget(List<AttackContext> attacks, List<Node> validPositions)
        {
            foreach (var attack in attacks)
            foreach (var node in validPositions)
            {
                if (attack.Pivot.IsAligned(node)) return node;
            }

            return null;
        }

        /// <summary>
        /// Attacks run one after another: the camera focuses on the pivot, the impact FX starts
        /// without being awaited, then the attack itself is awaited; the using disposes each attack
        /// context as soon as it ends.
        /// </summary>
        private IEnumerator FlamethrowerPerform(List<AttackContext> attacks)
        {
            foreach (var attack in attacks)
            {
                using (attack)
                {
                    attack.SetIsDummy(false);
                    attack.IgnoreCameraFocus = true;
                    Context.audioPlayer.SafePlay(_flamethrower.sfxCannonImpact);
                    yield return Context.flow.FocusNode(attack.Pivot);
                    CoroutineHelper.StartCoroutine(Context.Play(_flamethrower.impact, attack.Pivot));
                    yield return Context.PerformAttack(attack);
                }
            }
        }

        #endregion

        #region Gatling Cloche

        /// <summary>
        /// Asks GetStatusHits for targetsCount hits carrying the Cloche status, plays gatlingOut
        /// then gatlingEnd, and announces through delayedHits while the hits are still pooled.
        /// </summary>
        public IEnumerator GatlingClochePrepare()
        {
            yield return CleanDelayedHits();
            using (Context.GetStatusHits(_gatlingClocheConfig.weapon, _gatlingClocheConfig.status,
                       _gatlingClocheConfig.targetsCount, out var hits))
            {
                Context.audioPlayer.SafePlay(_sfxGatlingStart);
                yield return Context.PlayAnim("gatlingOut", "gatlingEnd");
                yield return Context.delayedHits.AnnounceDelayedHits(hits);
            }
        }

        /// <summary>
        /// One camera pass covers every target, then all attacks start in parallel and
        /// WaitForRoutines waits for all of them before the stop sound. Post-processing runs per
        /// attack after the gun retracts, and FreeAndClear releases the contexts before the random
        /// move.
        /// </summary>
        public IEnumerator GatlingClochePerform()
        {
            using (Context.PoolAttacks(_gatlingClocheConfig.weapon, out var attacks))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                yield return CleanDelayedHits();
                Context.audioPlayer.SafePlay(_sfxGatlingLoop);
                Context.LoopAnim("gatlingAttack");

                yield return Context.flow.FocusTargets(attacks, false);

                foreach (var attack in attacks)
                {
                    attack.IgnoreCameraFocus = true;
                    CoroutineHelper.StartCoroutine(Context.Play(_gatlingClocheConfig.impact, attack.Pivot));
                    CoroutineHelper.StartAndAddRoutine(Context.attackManager.Attack(attack), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
                Context.audioPlayer.SafePlay(_sfxGatlingStop);
                yield return Context.PlayAnim("gatlingEnd");

                yield return Context.PlayAnim("gatlingIn", "idle");
                foreach (var attack in attacks) yield return Context.attackPostProcess.PostProcess(attack);
                attacks.FreeAndClear();

                var node = Context.GetRandomNextMove();
                yield return MoveTo(node);
            }
        }

        #endregion

        #region Gatling Walk

        /// <summary>
        /// The destination is computed first, so the announced pivots lie in the walk column
        /// between the boss's row and the destination row.
        /// </summary>
        public IEnumerator GatlingWalkPrepare()
        {
            // Clean before
            using var poolNodes = PoolableList<Node>.Pool(out var nodes);
            using var poolCenterZone = PoolableList<Node>.Pool(out var centerZone);
            yield return CleanDelayedHits();

            var targetMove = GetGatlingWalkTargetMove();
            FillValidWalkPivots(targetMove, nodes, centerZone);

            // FX && Sfx Declaration
            Context.audioPlayer.SafePlay(_sfxGatlingStart);
            yield return CoroutineHelper.StartCoroutine(Context.PlayAnim("gatlingOut", "gatlingEnd"));
            yield return GatlingWalkDHs(targetMove, nodes).ForeachTime(Time.deltaTime);
        }

        private Node GetGatlingWalkTargetMove()
        {
            using var _ = Context.PoolValidPositions(out var validPositions);

            // Saved slot 1 (the middle spot) is treated as a special slot: when the boss already
            // stands there it takes a random next move, otherwise it heads to the first valid
            // position that is neither its current node nor that slot.
            if (Context.CurrentNode == Context.GetValidPosition(1))
            {
                return Context.GetRandomNextMove();
            }
            else
            {
                using var poolFiltered = validPositions.Pool(out var filtered);
                filtered.Remove(Context.CurrentNode);
                filtered.Remove(Context.GetValidPosition(1));
                return filtered.SafeGet(0);
            }
        }

        /// <summary>
        /// Fills nodes with walk pivots between the boss and targetMove, and centerZone with
        /// centre-zone nodes, each through a graph predicate.
        /// </summary>
        private void FillValidWalkPivots(Node targetMove, List<Node> nodes, List<Node> centerZone)
        {
            bool WalkPredicate(Node n) => IsValidWalk(n, Context.CurrentNode, targetMove);
            Context.Graph.FillNodesPredicate(WalkPredicate, nodes);
            bool CenterZonePredicate(Node n) => IsCenterZone(n, targetMove);
            Context.Graph.FillNodesPredicate(CenterZonePredicate, centerZone);
        }

        /// <summary>
        /// Min and Max make the row bounds independent of direction: a boss on row 8 walking to row
        /// 2 gives bounds 2 and 8, the same as the reverse walk.
        /// </summary>
        private bool IsValidWalk(Node candidate, Node boss, Node targetMove)
        {
            if (candidate.Coordinates.x != _gatlingWalkConfig.z2XCoordinate) return false;

            // limit on y by the targeting location
            var minY = Mathf.Min(boss.Coordinates.y, targetMove.Coordinates.y);
            var maxY = Mathf.Max(boss.Coordinates.y, targetMove.Coordinates.y);

            return new Vector2Int(minY, maxY).IsInRange(candidate.Coordinates.y);
        }

        /// <summary>
        /// Nodes aligned with the move target are rejected before the column and row checks.
        /// </summary>
        private bool IsCenterZone(Node candidate, Node moveTarget)
        {
            if (candidate.IsAligned(moveTarget)) return false;

            if (candidate.Coordinates.x == _gatlingWalkConfig.z2XCoordinate)
                return _gatlingWalkConfig.z2YCoordinates.IsInRange(candidate.Coordinates.y);

            return false;
        }

        /// <summary>
        /// Builds one hit per pivot, drops some through ExcludeHits, then announces what remains;
        /// the pooled list is freed when the coroutine ends.
        /// </summary>
        private IEnumerator GatlingWalkDHs(Node targetMove, List<Node> targets)
        {
            using var poolDhs = PoolableList<Attack.DelayedHit>.Pool(out var hits);
            yield return ComputeGatlingWalkDelayedHits(targets, hits);
            ExcludeHits(targetMove, hits);
            yield return Context.aiController.AnnounceDelayedHits(Context.Graph, hits);
        }

        /// <summary>
        /// Targets are shuffled before building hits. For each one the boss instance is simulated
        /// on the node to the right of the target, so GetAttack computes the hit from there, and
        /// after the loop the simulation returns to the starting node. One frame is yielded per
        /// target.
        /// </summary>
        private IEnumerator ComputeGatlingWalkDelayedHits(List<Node> targets, List<Attack.DelayedHit> hits)
        {
            targets.Shuffle();
            var origin = Context.CurrentNode;
            using var poolEnemies = Context.enemyParty.PoolNodes(out var enemyNodes);

            foreach (var target in targets)
            {
                Context.instance.Simulate(Context.Graph.Neighbour(target, EDirection.Right));

                using var attack = Context.GetAttack(_gatlingWalkConfig.weapon, target);
                var hit = Attack.DelayedHit.Pool(attack);
                hits.Add(hit);

                // Iterates backward so RemoveAt does not skip the entry that slides into the freed
                // index; nodes with z 0, enemy nodes and nodes holding a destructible prop are
                // removed.
                for (int i = hit.nodes.Count - 1; i >= 0; i--)
                {
                    if (hit.nodes[i].z == 0 || enemyNodes.Contains(hit.nodes[i]) ||
                        Context.Graph.TryFindPropModule(hit.nodes[i], out TacticMap.Props.Destructible _))
                    {
                        hit.nodes.RemoveAt(i);
                    }
                }

                yield return null;
            }

            Context.instance.Simulate(origin);
        }

        /// <summary>
        /// Example with the defaults: a destination 7 away uses the FullWalk range (2,2), so after
        /// sorting by maluses the two tail hits are removed and freed; the final sort orders the
        /// rest by pivot distance to the boss, nearest first.
        /// </summary>
        private void ExcludeHits(Node targetMove, List<Attack.DelayedHit> hits)
        {
            // Exclude hits depending on the attack target
            var excludedColumnsCount =
                (Context.CurrentNode.Distance(targetMove) > 5 ? _gatlingWalkConfig.z2ColumnsToExcludeFullWalk : _gatlingWalkConfig.z2ColumnsToExcludeMidWalk).RandomRange(true);

            BossAttackHelper.SortByMaluses(Context, _gatlingWalkConfig.malusWeights, hits);
            for (int i = 0; i < excludedColumnsCount; i++)
            {
                hits.RemoveAndGetLast().Free();
            }

            hits.Sort(Compare); // Will sort so it goes line by line
        }

        /// <summary>
        /// Sorts ascending by each pivot's distance to the boss's current node.
        /// </summary>
        private int Compare(Attack.DelayedHit a, Attack.DelayedHit b)
        {
            return a.pivot.Distance(Context.CurrentNode).CompareTo(b.pivot.Distance(Context.CurrentNode));
        }

        /// <summary>
        /// The destination is read from the walk's delayed hits before CleanDelayedHits clears
        /// them. The move starts in parallel with the attacks and is awaited after them, while the
        /// camera follows the boss offset the whole time.
        /// </summary>
        public IEnumerator GatlingWalkPerform()
        {
            using (GetMoveTarget(out var targetMove))
            using (Context.FollowBossOffset())
            using (Context.PoolAttacks(_gatlingWalkConfig.weapon, out var attacks))
            {
                yield return CleanDelayedHits();
                var move = CoroutineHelper.StartCoroutine(MoveTo(targetMove));
                yield return GatlinkgWalkPerformAttacks(attacks);
                yield return move;
            }
        }

        /// <summary>
        /// Returns a default dummy only so the call can sit in the using chain; both pools are
        /// released before returning and the result lives only in targetMove.
        /// </summary>
        private SDisposableDummy GetMoveTarget(out Node targetMove)
        {
            using (Context.PoolDelayedHits(_gatlingWalkConfig.weapon, out var delayedHits))
            using (Context.PoolValidPositions(out var validPositions))
            {
                var current = Context.CurrentNode;
                targetMove = GetWalkTargetMove(delayedHits, validPositions, current);
                return default;
            }
        }

        /// <summary>
        /// Works on a filtered copy, so validPositions is left untouched. When the boss stands on
        /// slot 1, the row of the second delayed hit picks the direction: with the boss on row 4
        /// and that hit on row 7, positions below row 4 are dropped.
        /// </summary>
        private Node GetWalkTargetMove(List<Attack.DelayedHit> delayedHits, List<Node> validPositions, Node current)
        {
            using var pool = validPositions.Pool(out var newValidPositions); // Filtered copy
            newValidPositions.Remove(current);

            // Same rule as GetGatlingWalkTargetMove: when the boss is not on slot 1, the target
            // is the first position left after dropping the current node and slot 1, so Prepare
            // and Perform agree on the destination.
            if (current != Context.GetValidPosition(1))
            {
                newValidPositions.Remove(Context.GetValidPosition(1));
                return newValidPositions.SafeGet(0);
            }

            // With fewer than two hits SafeGet yields null, the lifted comparison is false, and
            // the downward branch runs.
            if (delayedHits.SafeGet(1)?.pivot.Coordinates.y > current.Coordinates.y)
            {
                // Means we should jump UP
                newValidPositions.RemoveAll(n => n.Coordinates.y < current.Coordinates.y);
            }
            else
            {
                // We should jump DOWN
                newValidPositions.RemoveAll(n => n.Coordinates.y > current.Coordinates.y);
            }

            return newValidPositions.SafeGet(0);
        }

        /// <summary>
        /// Attacks start delayBetweenAttacks frames apart, so the sweep plays out over time; the
        /// stop sound and gatlingIn play before waiting for the last attacks. Post-processing and
        /// freeing happen after the routine pool is released.
        /// </summary>
        private IEnumerator GatlinkgWalkPerformAttacks(List<AttackContext> attacks)
        {
            Context.LoopAnim("gatlingAttack");
            Context.audioPlayer.SafePlay(_sfxGatlingLoop);
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                yield return Context.flow.FocusTargets(attacks, false);

                foreach (var attack in attacks)
                {
                    attack.IgnoreCameraFocus = true;
                    CoroutineHelper.StartAndAddRoutine(GatlingWalk(attack), routines);
                    yield return Tick.WaitForFrames(_gatlingWalkConfig.delayBetweenAttacks);
                }

                Context.audioPlayer.SafePlay(_sfxGatlingStop);
                yield return Context.PlayAnim("gatlingIn", "idle");
                yield return CoroutineHelper.WaitForRoutines(routines);
            }

            yield return Context.PostProcessAttacks(attacks);
            attacks.FreeAndClear();
        }

        /// <summary>
        /// The FX coroutine is started on its own and not tracked, and only the returned attack
        /// coroutine is added to the caller's routine list.
        /// </summary>
        private IEnumerator GatlingWalk(AttackContext attack)
        {
            CoroutineHelper.StartCoroutine(GatlingFXs(attack));
            return Context.attackManager.Attack(attack);
        }

        /// <summary>
        /// Walks the AoE nodes from last to first, spawning one random FX per node and waiting a
        /// random fxDelay frame count between spawns, then waits for every FX routine to finish.
        /// </summary>
        private IEnumerator GatlingFXs(AttackContext attack)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                var all = attack.AoeContext.Nodes;
                for (int i = all.Count - 1; i >= 0; i--)
                {
                    var n = all[i];
                    var fx = _gatlingWalkConfig.fxs.Random();
                    var duration = _gatlingWalkConfig.fxDelay.RandomRange(true);
                    CoroutineHelper.StartAndAddRoutine(Context.Play(fx, n), routines);
                    yield return Tick.WaitForFrames(duration); // Delay between each row
                }
                        
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        #endregion

        #region Crush

        /// <summary>
        /// The row band widens by one per try, with offsets 0 to 14, and the loop stops at the
        /// first try that fills the wrapper or after 15 tries. The hit is then announced, the room
        /// fall prepared and the reaction played.
        /// </summary>
        public IEnumerator CrushPrepare()
        {
            // Clean before
            using var poolDelayedHit = PoolableWrapper<Attack.DelayedHit>.Pool();
            yield return CleanDelayedHits();

            int i = 0;
            while (poolDelayedHit.value == null && i < 15)
            {
                yield return GetCrushDelayedHit(poolDelayedHit, i++);
            }

            // FX && Sfx Declarations
            Context.audioPlayer.SafePlay(_crushConfig.sfxPrepare);
            yield return Context.PlayAnim("crushStart");
            yield return Context.AnnounceDelayedHit(poolDelayedHit.value);
            yield return Context.controller.RoomFall.Prepare();
            // MARGARET REACTION
            yield return Context.MargaretReaction(_crushConfig.reaction);
        }

        // Sometimes the earliest attack isn't the right one, 0..15
        private IEnumerator GetCrushDelayedHit(PoolableWrapper<Attack.DelayedHit> delayedHit, int widthOffset)
        {
            // Candidate columns run from 1 to two left of the inner bounds' xMin, and rows span
            // the current row ± widthOffset; row 6 with offset 2 gives rows 4..8.
            var node = Context.CurrentNode;
            using var _ = Context.GetBounds(out var inner);
            var cDown = node.Coordinates.y;
            using var poolValidNodes =
                Context.Graph.PoolNodesCoordinatesRange(new Vector2Int(1, inner.xMin - 2),
                    new Vector2Int(cDown - widthOffset, cDown + widthOffset), out var validNodes);

            yield return BossAttackHelper.GetHit(Context, _crushConfig.weapon, _crushConfig.malusWeights, validNodes,
                delayedHit);
        }

        /// <summary>
        /// Room-fall hits and the crush pivot are read before CleanDelayedHits erases them. The
        /// crush jump runs only when a crush hit was announced, and the room fall always performs
        /// on the merged pivots.
        /// </summary>
        public IEnumerator CrushPerform()
        {
            using var pool = Context.PoolDelayedHits(Context.controller.RoomFall.Weapon, out var hits);
            using var poolMerged = hits.PoolMergedAoe(out var dhPivots);
            var hasCrush = Context.TryGetFirstHitPivot(_crushConfig.weapon, out var crushTarget);
            yield return CleanDelayedHits();
            if (hasCrush) yield return Crush(crushTarget);
            yield return Context.controller.RoomFall.Perform(dhPivots);
        }

        /// <summary>
        /// Focuses, jumps up off the graph, moves the camera to the target with the controller
        /// offset, then starts the fall onto the target with the given sorting layer and order.
        /// </summary>
        private IEnumerator JumpTo(Node target, SortingOrder layer, bool breakFloor)
        {
            yield return Context.FocusMove();
            yield return Context.instance.JumpUp(Context.Graph);
            yield return Context.flow.FocusNode(target, Context.controller.CameraMoveOffset);
            var layerId = SortingLayer.NameToID(layer.sortingLayer);
            var jump = CoroutineHelper.StartCoroutine(
                Context.instance.JumpTo(Context.Graph, _crushConfig.fallFramesDuration, target, layerId,
                    layer.sortingOrder));
            // The floor of Rooms[0] breaks while the fall is still running, fallFramesBeforeBreak
            // frames after the fall started; the jump is awaited only after the break.
            if (breakFloor)
            {
                yield return Tick.WaitForFrames(_crushConfig.fallFramesBeforeBreak);
                yield return Context.controller.RoomFall.OnBreak(Context.Rooms[0]);
            }

            yield return jump;
        }

        /// <summary>
        /// The attack is built on the node reached by the jump. It runs in the background while
        /// crushLoop holds for loopFramesDuration frames, crushEnd plays and the boss jumps back on
        /// baseLayer without breaking the floor; only then is the attack awaited.
        /// </summary>
        private IEnumerator Crush(Node crushTarget)
        {
            yield return JumpTo(crushTarget, _crushConfig.crushLayer, true);

            // FXs
            using (var attack = Context.GetAttack(_crushConfig.weapon, Context.CurrentNode))
            {
                Context.audioPlayer.SafePlay(_crushConfig.sfxStart);
                yield return Context.PlayAnim("crushStart", "crushLoop");
                CoroutineHelper.StartCoroutine(Context.PlayFx(_crushConfig.impact));
                // The crush attack is marked non-dummy, as the flamethrower attacks are.
                attack.SetIsDummy(false);
                attack.IgnoreCameraFocus = true;
                var attackRoutine = CoroutineHelper.StartCoroutine(Context.PerformAttack(attack));
                yield return Tick.WaitForFrames(_crushConfig.loopFramesDuration);
                yield return Context.PlayAnim("crushEnd", "idle");
                var node = Context.GetRandomNextMove();
                yield return JumpTo(node, _crushConfig.baseLayer, false);
                yield return attackRoutine;
            }
        }

        #endregion

        #region AI

        public IEnumerator MoveRandom()
        {
            var node = Context.GetRandomNextMove();
            yield return MoveTo(node);
        }

        /// <summary>
        /// Example: a target 7 away takes _fullWalkDuration (2 by default), which is above 1 and so
        /// adds _sfxMoveBis; a target 3 away takes 1 and plays only _sfxMove.
        /// </summary>
        private IEnumerator MoveTo(Node target, bool setNodeOnReachTarget = true)
        {
            var duration = Context.CurrentNode.Distance(target) > 5 ? _fullWalkDuration : _midWalkDuration;
            Context.audioPlayer.SafePlay(_sfxMove);
            if (duration > 1f)
            {
                Context.audioPlayer.SafePlay(_sfxMoveBis);
            }
            using (Context.FollowBossOffset())
            {
                yield return Context.instance.MoveTo(Context.Graph, target, duration, setNodeOnReachTarget);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Both statics are reset and then summed over _configs; three configs with weightAttack1
        /// values 1, 2 and 3 give TotalWeight1 = 6.
        /// </summary>
        private void ComputeTotalWeights()
        {
            AttackConfig.TotalWeight1 = 0;
            AttackConfig.TotalWeight2 = 0;
            foreach (var a in _configs)
            {
                AttackConfig.TotalWeight1 += a.weightAttack1;
                AttackConfig.TotalWeight2 += a.weightAttack2;
            }
        }
    }
}
