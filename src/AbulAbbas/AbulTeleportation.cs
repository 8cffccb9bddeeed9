/*
 * Runs a boss teleport move on the tactic map. Prepare announces one-shot delayed hits on special
 * spawn nodes. Perform picks a landing node, fires the announced attacks, replaces bodies at their
 * pivots and then teleports. PoolTargets builds the candidate nodes from special spawns that match
 * the configured data, keyed by spawn id, and both Prepare and TryGetTarget draw from it. Pooled
 * collections are released when their using blocks end, so they are only valid inside them.
 * Context must be set before any method runs.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Audio;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
    [System.Serializable]
    public class AbulTeleportation
    {
        /// <summary>
        /// Which spawns count as targets, the weapon used for the delayed hits, how many hits to
        /// announce and the attack timing.
        /// </summary>
        [SerializeField] private TargetConfig _target;
        [SerializeField] private AnimsConfig _anims;
        [SerializeField] private BossMargaretReaction _prepareReaction;

        internal AbulContext Context { get; set; }


        public IEnumerator Prepare()
        {
            // The first dictionary only keeps spawns listed in the current spawn's nextIds, so its
            // nodes are also in the second one; both are copied into lists so they can be
            // shuffled.
            using (PoolTargets(true, out Dictionary<string, Node> reachableTargets))
            using (PoolTargets(false, out Dictionary<string, Node> notReachableTargets))
            using (reachableTargets.Values.Pool(out List<Node> reachable))
            using (notReachableTargets.Values.Pool(out List<Node> notReachable))
            {
                Context.ClearDelayedHits(_target.oneShotWeapon, true);
                reachable.Shuffle();
                notReachable.Shuffle();
                // Reachable nodes stay at the front and are picked first; e.g. with targetsCount
                // 2, reachable {A} and others {A, B, C}, the hits go on A and then on one of B or
                // C.
                reachable.AddRangeNotNullNoDuplicate(notReachable);
                for (int i = 0; i < _target.targetsCount; i++)
                {
                    Node target = reachable.RemoveAtAndGet(0);
                    // A null target ends the loop early, so fewer than targetsCount hits can be
                    // announced.
                    if (target == null) break;
                    DelayedHit hit = Context.GetDelayedHit(_target.oneShotWeapon, target);
                    yield return Context.AnnounceDelayedHit(hit);
                }

                yield return Context.Focus();
                yield return Context.MargaretReaction(_prepareReaction, Context.Abul);
            }
        }

        public IEnumerator Perform()
        {
            // The target is chosen before ClearDelayedHits runs below, because TryGetTarget
            // prefers the pivot of an announced hit; with no valid target Abul keeps his current
            // node and direction.
            if (!TryGetTarget(out Node target, out EDirection direction))
            {
                target = Context.CurrentNode;
                direction = Context.CurrentDirection;
            }

            List<Node> pivots = null;
            using (Context.PoolAttacks(_target.oneShotWeapon, out var attacks))
            using (attacks.PoolPivots(ref pivots))
            {
                Context.ClearDelayedHits(_target.oneShotWeapon, true);
                var sfx = Context.PlayCurrentPosition(_anims.tornadoSfx);
                yield return Context.PerformAndFreeAttacks(attacks, _target.randomDelay, _target.impact);
                // The tornado sound lasts only while the attacks play out.
                sfx.Stop();
                yield return BossAttackHelper.ReplaceBodies(Context, pivots);
            }

            yield return Teleport(target, direction);
        }

        /// <summary>
        /// The retreat animation runs in parallel, and the smoke effect starts smokeFxDelayTick
        /// frames later. Only after the retreat ends does the view run out, the node change and the
        /// controller focus. The view then runs in facing tpDirection.
        /// </summary>
        public IEnumerator Teleport(Node tpNode, EDirection tpDirection)
        {
            Context.PlayCurrentPosition(_anims.sfx);
            var retreatAnim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_anims.retreatAnim));
            yield return Tick.WaitForFrames(_anims.smokeFxDelayTick);
            CoroutineHelper.StartCoroutine(Context.Play(_anims.smokeFx));
            yield return retreatAnim;
            AbulAbbasCharacterInstanceView view = Context.Abul.View as AbulAbbasCharacterInstanceView;
            yield return view.RunOut(Context.CurrentDirection);
            Context.Abul.SetNode(tpNode);
            yield return Context.controller.Focus();
            yield return view.RunIn(tpDirection);
        }

        /// <summary>
        /// Keeps the direction Abul already faces.
        /// </summary>
        public IEnumerator Teleport(Node tpNode) => Teleport(tpNode, Context.CurrentDirection);


        /// <summary>
        /// Returns false only when there are no matching spawn directions or no targets at all, and
        /// node is null in that case.
        /// </summary>
        private bool TryGetTarget(out Node node, out EDirection direction)
        {
            using (PoolTargets(true, out var reachableTargets))
            using (Context.PoolDelayedHits(_target.oneShotWeapon, out var delayedHits))
            using (PoolTargets(false, out var notReachableTargets))
            using (Context.Graph.PoolSpecialSpawnPointDirections(_target.spawnData, true, out var notReachableDirections))
            {
                if (notReachableDirections.IsNullOrEmpty() || notReachableTargets.IsNullOrEmpty())
                {
                    Debug.LogError($"Abul Abbas can't TP because there is no SpecialSpawn with data {_target.spawnData}", Context.controller);
                    node = null;
                    direction = EDirection.OMNI;
                    return false;
                }

                // The order of preference is the pivot of a random announced hit for this weapon,
                // then a random reachable target, then any target.
                if (!delayedHits.IsNullOrEmpty())
                {
                    node = delayedHits.Random().pivot;
                }
                else if (reachableTargets.IsNullOrEmpty())
                {
                    Debug.LogError($"Abul Abbas no reachable valid target! Pick a random target", Context.controller);
                    node = notReachableTargets.Values.PickRandom();
                }
                else
                {
                    node = reachableTargets.Values.PickRandom();
                }

                // A spawn with no stored direction, or with OMNI, keeps the current facing.
                if (!notReachableDirections.TryGetValue(node, out direction) || direction == EDirection.OMNI)
                {
                    direction = Context.CurrentDirection;
                }

                return true;
            }
        }


        /// <summary>
        /// Maps each spawn id string to its node and skips the node Abul stands on. When
        /// reachableOnly is set, only ids in the current spawn's nextIds are kept. The returned
        /// handle owns ids, so disposing it releases the dictionary.
        /// </summary>
        public PoolableDictionary<string, Node> PoolTargets(bool reachableOnly, out Dictionary<string, Node> ids)
        {
            using (Context.Graph.PoolSpecialSpawnDatas(_target.spawnData, true, out var reachableDatas))
            using (Context.Graph.PoolSpecialSpawnDatas(_target.spawnData, false, out var notReachableDatas))
            {
                var result = PoolableDictionary<string, Node>.Pool(out ids);
                // With no current node the dictionary is returned empty.
                if (Context.CurrentNode == null) return result;
                if (!reachableDatas.TryGetValue(Context.CurrentNode, out SpecialSpawn current))
                {
                    Debug.LogError("Abul Abbas couldn't find a special spawn for his current node!", Context.controller);
                    // Falls back to a random spawn so the filter below still has nextIds to check.
                    current = reachableDatas.Values.PickRandom();
                }

                foreach ((Node node, SpecialSpawn data) in notReachableDatas)
                {
                    if (node == Context.CurrentNode) continue;
                    if (reachableOnly && !current.nextIds.Contains(data.id)) continue;
                    ids[data.id.ToString()] = node;
                }

                return result;
            }
        }

        [System.Serializable]
        private class TargetConfig
        {
            public SpecialSpawnData spawnData;
            public WeaponSheet oneShotWeapon;
            /// <summary>
            /// The largest number of delayed hits Prepare announces.
            /// </summary>
            public int targetsCount = 2;
            public Vector2Int randomDelay;
            public FxSortHandle impact;
        }

        [System.Serializable]
        private class AnimsConfig
        {
            public string prepareFeedback = "Move next turn";
            public FxSortHandle smokeFx;
            public AudioEvent sfx;
            public AudioEvent tornadoSfx;
            public string retreatAnim = "retreat";
            /// <summary>
            /// Frames between starting the retreat animation and starting the smoke effect.
            /// </summary>
            public int smokeFxDelayTick = 4;
            public float smokeFxForwardOffset = .5f;
        }
    }
}
