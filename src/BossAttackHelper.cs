/*
 * Chooses where a boss weapon lands and, after rooms drop or units die, moves revivable units'
 * bodies to free nodes. FillHits lowers a score threshold from the weapon AoE node count to zero.
 * On each pass it draws random candidate pivots, builds a hit for each, removes unusable nodes,
 * and keeps the hit only if it overlaps no earlier hit and meets the threshold. A score is the
 * remaining node count plus negative maluses for enemies and destructibles found on those nodes.
 * The body helpers first gather the affected units and the free nodes, then relocate the units at
 * the same time and reveal them one by one.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools.Extensions;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    public static class BossAttackHelper
    {
        /// <summary>
        /// Bundles the inputs of one FillHits run so the private overloads pass a single value
        /// instead of six.
        /// </summary>
        public struct SComputationContext
        {
            public IBossContext context;
            public WeaponSheet weapon;
            public int requiredHitsCount;
            public SMalusWeights malusWeights;
            /// <summary>
            /// When true, nodes of a hit outside zone are removed; when false, zone only supplies
            /// the pivots to try, as GetHit uses it.
            /// </summary>
            public bool zoneIsAoe;
            public List<Node> zone;
        }

        /// <summary>
        /// Overloads without weights use SMalusWeights.Default and treat the zone as the AoE
        /// boundary.
        /// </summary>
        public static IEnumerator FillHitsForeachTime(IBossContext context, WeaponSheet weapon,
            int requiredHitsCount, List<Node> zone, List<DelayedHit> hits) =>
            FillHitsForeachTime(context, weapon, requiredHitsCount, SMalusWeights.Default, true, zone, hits);

        public static IEnumerator FillHitsForeachTime(IBossContext context, WeaponSheet weapon,
            int requiredHitsCount, SMalusWeights malusWeights, bool zoneIsAoe, List<Node> zone, List<DelayedHit> hits) =>
            FillHits(context, weapon, requiredHitsCount, malusWeights, zoneIsAoe, zone, hits).ForeachTime(Time.deltaTime);

        public static IEnumerator FillHits(IBossContext context, WeaponSheet weapon,
            int requiredHitsCount, List<Node> zone, List<DelayedHit> hits) =>
            FillHits(context, weapon, requiredHitsCount, SMalusWeights.Default, true, zone, hits);

        public static IEnumerator FillHits(IBossContext context, WeaponSheet weapon,
            int requiredHitsCount, SMalusWeights malusWeights, bool zoneIsAoe,
            List<Node> zone, List<DelayedHit> hits)
        {
            SComputationContext computationContext = new()
            {
                context = context,
                weapon = weapon,
                requiredHitsCount = requiredHitsCount,
                malusWeights = malusWeights,
                zoneIsAoe = zoneIsAoe,
                zone = zone,
            };

            // Starting threshold for the passes below; a hit's score is its kept node count plus
            // maluses.
            int maxScore = weapon.Aoe.GetNodesCount();

            using (PoolableList<DelayedHit>.Pool(out var hitsOnZone))
            {
                using (zone.Pool(out var candidates))
                {
                    // Passes run from strictest to loosest, so better hits are taken first.
                    // hitsOnZone and candidates persist across passes, so requiredHitsCount counts
                    // hits from every pass and an accepted pivot is never tried again. Example:
                    // AoE of 5 nodes with 2 hits required; if the minScore 5 pass finds one hit,
                    // later passes only look for one more. A score below 0 is never accepted.
                    for (int i = maxScore; i >= 0; i--)
                    {
                        yield return FillHits(computationContext, candidates, hitsOnZone, i, hits);
                    }
                }
            }
        }

        private static IEnumerator FillHits(SComputationContext computationContext,
            List<Node> candidates, List<DelayedHit> hitsOnZone, int minScore, List<DelayedHit> allHits)
        {
            // A copy is drawn from so a pivot rejected at this threshold stays in candidates and
            // can be retried at a lower one.
            using (candidates.Pool(out var candidatesCopy))
            {
                // The pass ends once enough hits exist overall or every candidate has been drawn
                // once.
                while (hitsOnZone.Count < computationContext.requiredHitsCount && !candidatesCopy.IsNullOrEmpty())
                {
                    var candidate = candidatesCopy.PopRandom();
                    DelayedHit hit = computationContext.context.GetDelayedHit(computationContext.weapon, candidate);
                    // Nodes are removed before scoring so the score counts only nodes the hit can
                    // really affect.
                    RemoveInvalidNodes(computationContext, hit);
                    int score = GetScore(computationContext, hit, allHits);
                    // Accepted hits go into both the per-run list and the caller's list; GetScore
                    // checks overlap against the caller's list.
                    if (score >= minScore)
                    {
                        candidates.Remove(candidate);
                        hitsOnZone.Add(hit);
                        allHits.Add(hit);
                    }
                    else
                    {
                        // A rejected hit is put in no list, so it is disposed here.
                        hit.Dispose();
                    }

                    // Yields once per candidate tried, accepted or not.
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift unvisited nodes. A node goes if it carries a
        /// Hole prop or is an extended node. It also goes if it lies outside the zone when the zone
        /// is the AoE.
        /// </summary>
        private static void RemoveInvalidNodes(SComputationContext computationContext, DelayedHit hit)
        {
            var graph = computationContext.context.Graph;
            for (int j = hit.nodes.Count - 1; j >= 0; j--)
            {
                Node node = hit.nodes[j];
                bool remove = graph.HasPropModule<Hole>(node) || computationContext.context.Graph.IsExtendedNode(node);
                if (computationContext.zoneIsAoe)
                {
                    remove |= !computationContext.zone.Contains(node);
                }

                if (remove)
                {
                    hit.nodes.RemoveAt(j);
                }
            }
        }

        /// <summary>
        /// Overlap with the merged AoE of hits already chosen returns -1, which fails every
        /// threshold from zero up, so chosen hits never share nodes. Otherwise, for example, 4
        /// nodes with one enemy at enemy weight 2 give 4 - 2 = 2, accepted on the minScore 2 pass.
        /// </summary>
        private static int GetScore(SComputationContext computationContext, DelayedHit hit, List<DelayedHit> hits)
        {
            using (hits.PoolMergedAoe(out var mergedAoe))
            {
                int score = hit.nodes.Count;
                if (mergedAoe.ContainsAny(hit.nodes))
                {
                    return -1;
                }

                score += GetMalus(computationContext, hit);
                return score;
            }
        }

        public static int Maluses(IBossContext context, DelayedHit hit) => GetMalus(context, hit, SMalusWeights.Default);
        
        public static IEnumerator GetHit(IBossContext context, WeaponSheet weapon,
            List<Node> zone, PoolableWrapper<DelayedHit> hit) =>
            GetHit(context, weapon, SMalusWeights.Default, zone, hit);

        /// <summary>
        /// Requests a single hit with zoneIsAoe false, so pivots only decide where hits are centred
        /// and the hit's nodes are not clipped to them. The result is read with SafeGet(0) into the
        /// wrapper.
        /// </summary>
        public static IEnumerator GetHit(IBossContext context, WeaponSheet weapon,
            SMalusWeights malusWeights, List<Node> pivots, PoolableWrapper<DelayedHit> hit)
        {
            using (PoolableList<DelayedHit>.Pool(out var hits))
            {
                yield return FillHitsForeachTime(context, weapon, 1, malusWeights, false, pivots, hits);
                hit.value = hits.SafeGet(0);
            }
        }

        public static int GetScore(IBossContext context, AttackContext attack) =>
            GetScore(context, attack, SMalusWeights.Default);

        public static int GetScore(IBossContext context, AttackContext attack, SMalusWeights malusWeights) =>
            GetScore(context, attack.AoeContext.Nodes, malusWeights);

        public static int GetMalus(IBossContext context, AttackContext attack) =>
            GetMalus(context, attack, SMalusWeights.Default);
        
        public static int GetMalus(IBossContext context, AttackContext attack, SMalusWeights malusWeights) => 
            GetMalus(context, attack.AoeContext.Nodes, malusWeights);

        public static int GetMalus(SComputationContext computationContext, DelayedHit hit) =>
            GetMalus(computationContext.context, hit, computationContext.malusWeights);
        
        public static int GetMalus(IBossContext context, DelayedHit hit) => 
            GetMalus(context, hit, SMalusWeights.Default);
        
        public static int GetMalus(IBossContext context, DelayedHit hit, SMalusWeights malusWeights) => 
            GetMalus(context, hit.nodes, malusWeights);
        
        public static int GetScore(IBossContext context, List<Node> hit, List<Node> zone) => 
            GetScore(context, hit, zone, SMalusWeights.Default);

        /// <summary>
        /// Removes nodes from the caller's list in place, always clipping to zone as well as
        /// dropping holes and extended nodes. It then scores what remains.
        /// </summary>
        public static int GetScore(IBossContext context, List<Node> hit, List<Node> zone, SMalusWeights malusWeights)
        {
            for (int i = hit.Count - 1; i >= 0; i--)
            {
                Node node = hit[i];
                if (context.Graph.HasPropModule<Hole>(node) || !zone.Contains(node) || context.Graph.IsExtendedNode(node))
                {
                    hit.RemoveAt(i);
                }
            }
            return GetScore(context, hit, malusWeights);
        }

        public static int GetScore(IBossContext context, List<Node> hit) => 
            GetScore(context, hit, SMalusWeights.Default);
        
        /// <summary>
        /// Score is the node count plus the combined malus, e.g. 3 nodes with one destructible at
        /// weight 1 gives 2.
        /// </summary>
        public static int GetScore(IBossContext context, List<Node> hit, SMalusWeights malusWeights) => 
            hit.Count + GetMalus(context, hit, malusWeights);

        public static int GetMalus(IBossContext context, List<Node> hit) => GetMalus(context, hit, SMalusWeights.Default);
        
        public static int GetMalus(IBossContext context, List<Node> hit, SMalusWeights malusWeights) =>
            (EnemyMalus(context, hit, malusWeights) + DestructibleMalus(context, hit, malusWeights));

        public static int EnemyMalus(IBossContext context, List<Node> hit) => EnemyMalus(context, hit, SMalusWeights.Default);
        
        public static int EnemyMalus(IBossContext context, List<Node> hit, SMalusWeights malusWeights)
        {
            int malus = 0;
            // target is only an out slot for TryFindEnemyOnNode and is reused across nodes; its
            // value is not read here.
            CharacterInstance target = default;
            //one enemy malus weight per enemy in zone of effect
            foreach (Node node in hit)
            {
                if (context.Graph.TryFindEnemyOnNode(node, ref target))
                {
                    malus -= malusWeights.enemy;
                }
            }

            return malus;
        }

        public static int DestructibleMalus(IBossContext context, List<Node> hit) => DestructibleMalus(context, hit, SMalusWeights.Default);
        
        public static int DestructibleMalus(IBossContext context, List<Node> hit, SMalusWeights malusWeights)
        {
            int malus = 0;
            //one destructible malus weight per destructible in zone of effect
            foreach (Node node in hit)
            {
                if (context.Graph.TryFindPropModule(node, out Destructible _))
                {
                    malus -= malusWeights.destructible;
                }
            }

            return malus;
        }

        /// <summary>
        /// The caller must dispose the returned handle; the dictionary is only valid until then. A
        /// hit listed twice keeps one entry with the same value.
        /// </summary>
        public static PoolableDictionary<DelayedHit, int> PoolMaluses(IBossContext context, SMalusWeights malusWeights, List<DelayedHit> hits, out Dictionary<DelayedHit, int> maluses)
        {
            var malusesPool = PoolableDictionary<DelayedHit, int>.Pool(out maluses);

            foreach (DelayedHit hit in hits)
            {
                int malus = GetMalus(context, hit, malusWeights);
                maluses[hit] = malus;
            }
            return malusesPool;
        }

        public static void SortByMaluses(IBossContext context, List<DelayedHit> hits, bool reverse = false) =>
            SortByMaluses(context, SMalusWeights.Default, hits, reverse);
        
        public static void SortByMaluses(IBossContext context, SMalusWeights malusWeights, List<DelayedHit> hits, bool reverse = false)
        {
            using (PoolMaluses(context, malusWeights, hits, out var maluses))
            {
                // Maluses are computed once per hit above instead of at every comparison; reverse
                // is passed through to the sort.
                hits.Sort(maluses, reverse);
            }
        }

        internal static IEnumerator DropRoomAndReplaceBodies(BossContext context, TacticMapRoom room, bool tilt = true, bool focusRoom = true)
        {
            using (PoolableList<TacticMapRoom>.Pool(out var rooms))
            {
                rooms.Add(room);
                yield return DropRoomAndReplaceBodies(context, rooms, tilt, focusRoom);
            }
        }
        
        /// <summary>
        /// The rooms' nodes are collected before any room is dropped, so the bodies on that area
        /// can still be found afterwards. Rooms drop one after another, with focusRoom choosing the
        /// focused variant. Bodies are replaced only after the last drop.
        /// </summary>
        internal static IEnumerator DropRoomAndReplaceBodies(BossContext context, List<TacticMapRoom> rooms, bool tilt = true, bool focusRoom = true)
        {
            List<Node> aoe = default;
            using (rooms.PoolNodes(ref aoe))
            {
                foreach (TacticMapRoom room in rooms)
                {
                    if (focusRoom)
                    {
                        yield return context.flow.FocusDropAndRemoveRoom(room, tilt);
                    }
                    else
                    {
                        yield return context.flow.DropAndRemoveRoom(room, tilt);
                    }
                }

                yield return ReplaceBodies(context, aoe);
            }
        }

        /// <summary>
        /// Units on the nodes are killed first. ReplaceBodies then queries the same nodes again to
        /// find whom to move.
        /// </summary>
        internal static IEnumerator KillUnitsAndReplaceBodies(BossContext context, List<Node> aoe)
        {
            List<CharacterInstance> units = default;
            using (context.flow.TacticMap.PoolUnitsOnNodes(aoe, ref units))
            {
                foreach (CharacterInstance unit in units)
                {
                    unit.KillImmediate(false);
                }
                yield return ReplaceBodies(context, aoe);
            }
        }

        internal static IEnumerator ReplaceBodies(BossContext context, List<Node> aoe)
        {
            List<CharacterInstance> units = default;
            List<Node> availableNodes = default;
            using (context.flow.TacticMap.PoolUnitsOnNodes(aoe, ref units))
            {
                using (context.flow.TacticMap.PoolAllNodesAvailable(ref availableNodes))
                {
                    // The cleared area is excluded so no body is placed back onto it.
                    availableNodes.RemoveRange(aoe);
                    yield return ReplaceBodies(context, units, availableNodes);
                }
            }
        }

        /// <summary>
        /// Considers every player party instance against all available nodes, with no area
        /// excluded.
        /// </summary>
        internal static IEnumerator ReplaceBodies(BossContext context)
        {
            List<Node> availableNodes = default;
            using (context.playerParty.AllInstances.Pool(out var units))
            {
                using (context.flow.TacticMap.PoolAllNodesAvailable(ref availableNodes))
                {
                    yield return ReplaceBodies(context, units, availableNodes);
                }
            }
        }

        /// <summary>
        /// Only units that CanRevive accepts are moved. Each takes a node popped at random, so no
        /// two share a destination. All Replace routines run together and are awaited before the
        /// sequential reveals. The room post-process runs last, only when one is set.
        /// </summary>
        private static IEnumerator ReplaceBodies(BossContext context, List<CharacterInstance> units, List<Node> availableNodes)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var coroutines))
            {
                using (PoolableList<CharacterInstance>.Pool(out var replacedUnits))
                {
                    foreach (CharacterInstance unit in units)
                    {
                        if (context.canRevive.CanRevive(unit))
                        {
                            Node node = availableNodes.PopRandom();

                            CoroutineHelper.StartAndAddRoutine(Replace(unit, node), coroutines);
                            replacedUnits.Add(unit);
                        }
                    }

                    yield return CoroutineHelper.WaitForRoutines(coroutines);

                    foreach (CharacterInstance replacedUnit in replacedUnits)
                    {
                        yield return ShowReplaced(context, replacedUnit);
                    }

                    if (context.removeRoomPostProcess.IsNotNull())
                    {
                        context.removeRoomPostProcess.PostProcess();
                    }
                }
            }
        }

        /// <summary>
        /// The node is set before the animation, so it plays at the new position in the unit's
        /// current facing.
        /// </summary>
        private static IEnumerator Replace(CharacterInstance unit, Node node)
        {
            unit.SetNode(node);
            yield return unit.PlayAnim("deathGrenade", unit.CurrentDirection);
        }

        /// <summary>
        /// The view is hidden before the GameObject is activated so the unit does not appear before
        /// focus. After a color lerp to white with a duration argument of 1f, the unit is set on
        /// its current node again and made visible. Its update callback then fires.
        /// </summary>
        private static IEnumerator ShowReplaced(BossContext context, CharacterInstance unit)
        {
            unit.View.Hide();
            unit.SafeSetGameobjectActive(true);
            yield return context.flow.FocusUnit(unit);
            yield return unit.View.LerpColor(Color.white, 1f);
            unit.SetNode(unit.CurrentNode);
            unit.View.SetVisible();
            unit.CallUpdateCallback();
        }
    }
}
