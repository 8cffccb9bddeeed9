/*
 * Runs a boss's attack cycle on a tactical node graph. At turn end it announces delayed hits:
 * machine gun on even turns, jump then salve on odd turns. At the next turn start it fires
 * whichever weapon still has pending hits, salve first. Salve hits are placed around the boss, on
 * each live player, then scattered with spacing. Machine gun hits go to the best-scoring
 * neighbouring nodes. Jump moves the boss to a special spawn point picked by distance rules with
 * fallbacks. All shared state goes through Context, which must be assigned before any method runs.
 */
namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Rentetor.Helpers.Coroutines;
    using Rentetor.MetalSlug.Bosses.JupiterKing;
    using Rentetor.MetalSlug.LevelBuilding;
    using Rentetor.MetalSlug.Pathfinding;
    using Rentetor.MetalSlug.SpecialActions;
    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.MetalSlug.TacticMap.Attack;
    using Rentetor.MetalSlug.TacticMap.Props;
    using Rentetor.MetalSlug.Weapons;
    using Rentetor.Tools;
    using UnityEngine;

    [System.Serializable]
    public class OneilAttack
    {
        /// <summary>
        /// Filter levels read by Valid: Valid needs both the player-range and boss-distance checks,
        /// Fallback needs only the boss-distance check, and All accepts every node.
        /// </summary>
        public enum EJumpTarget
        {
            Valid,
            Fallback,
            All
        }
        [SerializeField] private SSalve _salve;
        [SerializeField] private SJump _jump;
        [SerializeField] private SMachineGun _machineGun;
        [SerializeField] private SBonus _bonus;

        internal OneilContext Context { get; set; }

        /// <summary>
        /// Drops pending hits for both weapons before new ones are prepared or fired, passing false
        /// for the machine gun and true for the salve.
        /// </summary>
        public void CleanDelayedHits()
        {
            Context.ClearDelayedHits(_machineGun.weapon, false);
            Context.ClearDelayedHits(_salve.weapon, true);
        }

        /// <summary>
        /// Returns null when neither weapon has pending hits, so callers must handle a null
        /// coroutine; salve wins when both have hits.
        /// </summary>
        public IEnumerator TurnStart()
        {
            if (Context.HasDelayedHits(this._salve.weapon))
                return this.PerformSalve();

            else if (Context.HasDelayedHits(this._machineGun.weapon))
                return this.PerformMachineGun();

            return null;
        }

        public IEnumerator TurnEnd()
        {
            // Parity of the turn counter picks the pattern, e.g. turn 4 preps the machine gun and
            // turn 5 jumps then preps the salve. Jumping first means the salve's hits next to the
            // boss are built around the new node.
            if (Context.flow.Turns % 2 == 0)
                yield return this.PrepareMachineGun();

            else
            {
                yield return this.Jump();
                yield return this.PrepareSalve();
            }
        }

        /// <summary>
        /// Each choice pairs a name with a prepare and a perform coroutine; the jump has no prepare
        /// step, so its whole effect runs as the perform step.
        /// </summary>
        public void FillChoices(List<SAttackChoice> attacks)
        {
            attacks.Add(new SAttackChoice("Machine Gun", this.PrepareMachineGun, this.PerformMachineGun));
            attacks.Add(new SAttackChoice("Jump", null, this.Jump));
            attacks.Add(new SAttackChoice("Salve", this.PrepareSalve, this.PerformSalve));
        }

        /// <summary>
        /// The returned pooled dictionary owns ids, so the caller must dispose it. Keys are spawn
        /// data ids as strings, and a repeated id overwrites the earlier node. The boss's current
        /// node is always skipped, whatever the filter.
        /// </summary>
        public PoolableDictionary<string, Node> PoolJumpTargets(EJumpTarget target, out Dictionary<string, Node> ids)
        {
            using (Context.Graph.PoolSpecialSpawnDatas(this._jump.spawnPoint, false, out var nodes))
            {
                var poolableDico = PoolableDictionary<string, Node>.Pool(out ids);

                foreach (var node in nodes)
                {
                    if (node.Key == Context.CurrentNode || !this.Valid(node.Key, target))
                        continue;

                    ids[node.Value.id.ToString()] = node.Key;
                }
                return poolableDico;
            }
        }

        /// <summary>
        /// A null target logs an error and ends at once. The boss is hidden before SetNode so the
        /// move is not seen. Then Focus and framesBeforeReappear run before it shows again with the
        /// exit sound and animation.
        /// </summary>
        public IEnumerator Jump(Node target)
        {
            if (target == null)
            {
                Debug.LogError("ONeil: null target was requested for jump!");
                yield break;
            }

            Context.PlayCurrentPosition(this._jump.sfx);
            Context.ONeil.View.CancelLoop();
            yield return Context.ONeil.PlayAnim(this._jump.anim);

            Context.ONeil.View.Hide();
            Context.ONeil.SetNode(target);
            yield return Context.Focus();

            yield return Tick.WaitForFrames(_jump.framesBeforeReappear);

            Context.ONeil.View.Show();
            Context.PlayCurrentPosition(this._jump.sfxOut);
            yield return Context.ONeil.PlayAnimThenIdle(this._jump.animOut);
        }

        /// <summary>
        /// Trims bonus machine gun hits back to the base count by removing random ones, e.g. 5
        /// pending with hitsCount 3 drops two at random.
        /// </summary>
        public void RemoveAttackBonus()
        {
            using (Context.PoolDelayedHits(this._machineGun.weapon, out var mg))
            {
                while (mg.Count > _machineGun.hitsCount)
                {
                    var hit = mg.PopRandom();
                    Context.delayedHits.Remove(hit);
                }
            }

            // Salve hits with a target are removed, while hits whose Target is null stay pending.
            Context.RemoveStatus(this._bonus.salveStatus);

            using (Context.PoolDelayedHits(this._salve.weapon, out var salve))
            {
                foreach (var hit in salve)
                {
                    if (hit.Target.IsNotNull())
                        Context.delayedHits.Remove(hit);
                }
            }
        }

        private IEnumerator Jump()
        {
            var target = GetJumpTarget();
            return Jump(target);
        }

        /// <summary>
        /// Tries three tiers in order: both distance rules, then boss distance only, then any spawn
        /// point of the configured type.
        /// </summary>
        private Node GetJumpTarget()
        {
            using (Context.Graph.PoolSpecialSpawnPoints(_jump.spawnPoint, false, out var targets))
            {
                if (!TryGetJumpTarget(targets, out var target)
                  && !TryGetJumpTargetONeilDistanceOnly(targets, out target))
                    target = targets.Random();

                return target;
            }
        }

        /// <summary>
        /// Picks at random among nodes that pass both checks; success is judged only by whether the
        /// pick is non-null.
        /// </summary>
        private bool TryGetJumpTarget(List<Node> targets, out Node target)
        {
            using (PoolableList<Node>.Pool(out var valid))
            {
                foreach (var node in targets)
                {
                    if (DistanceFromPlayers(node)
                      && DistanceFromONeil(node))
                        valid.Add(node);
                }

                target = valid.Random();
                return target != null;
            }
        }

        /// <summary>
        /// Same random pick as TryGetJumpTarget, but ignoring where the players stand.
        /// </summary>
        private bool TryGetJumpTargetONeilDistanceOnly(List<Node> targets, out Node target)
        {
            using (PoolableList<Node>.Pool(out var valid))
            {
                foreach (var node in targets)
                {
                    if (DistanceFromONeil(node))
                        valid.Add(node);
                }

                target = valid.Random();
                return target != null;
            }
        }

        /// <summary>
        /// A node passes when Context.Distance reaches the threshold, e.g. distanceFromOneil 3
        /// rejects distances 0 to 2.
        /// </summary>
        private bool DistanceFromONeil(Node node)
        {
            return Context.Distance(node) >= this._jump.distanceFromOneil;
        }

        /// <summary>
        /// Every live player's distance must fall in the distanceFromPlayers range, and one player
        /// outside it rejects the node. With no live players, every node passes.
        /// </summary>
        private bool DistanceFromPlayers(Node node)
        {
            using (Context.playerParty.PoolActualPlayerUnitsAlive(out var players))
            {
                foreach (var player in players)
                {
                    int dist = node.Distance(player.CurrentNode);

                    if (!this._jump.distanceFromPlayers.IsInRange(dist))
                        return false;
                }
                return true;
            }
        }

        private bool Valid(Node node, EJumpTarget target)
        {
            switch (target)
            {
                case EJumpTarget.Valid:
                    return DistanceFromPlayers(node)
                      && DistanceFromONeil(node);

                case EJumpTarget.Fallback:
                    return DistanceFromONeil(node);

                case EJumpTarget.All:
                default:
                    return true;
            }
        }

        // Salve
        private IEnumerator PrepareSalve()
        {
            // Hits fill in a fixed order: next to the boss, one per live player, then scattered
            // hits up to attacksCount. Bonus hits are added afterwards and do not count toward
            // attacksCount. Old hits are cleared first, so a re-prepare replaces them instead of
            // stacking.
            using (PoolableList<DelayedHit>.Pool(out var hits))
            using (Context.Graph.PoolAllNodes(out var eligibleToPowerUp))
            {
                CleanDelayedHits();

                yield return FillSalveAdjacentONeil(hits);
                yield return FillSalvePlayers(hits);
                yield return FillSalveRemaining(hits);

                FillSalveBonus(hits);
                yield return Context.AnnounceDelayedHits(hits);
            }
        }

        /// <summary>
        /// Places hitsAdjacentToOneil hits chosen among the boss's neighbouring nodes.
        /// </summary>
        private IEnumerator FillSalveAdjacentONeil(List<DelayedHit> hits)
        {
            using (Context.Graph.PoolNeighbours(Context.CurrentNode, out var neighbours))
                // Foreach attack
                yield return BossAttackHelper.FillHitsForeachTime(Context, this._salve.weapon, this._salve.hitsAdjacentToOneil, SMalusWeights.Default, false, neighbours, hits);
        }

        /// <summary>
        /// Places one hit per live player, chosen among the nodes the players stand on.
        /// </summary>
        private IEnumerator FillSalvePlayers(List<DelayedHit> hits)
        {
            using (Context.playerParty.PoolActualPlayerUnitsAlive(out var players))
            using (players.PoolNodes(out var playerNodes))
                // Foreach attack
                yield return BossAttackHelper.FillHitsForeachTime(Context, this._salve.weapon, players.Count, SMalusWeights.Default, false, playerNodes, hits);
        }

        private IEnumerator FillSalveRemaining(List<DelayedHit> hits)
        {
            // Tops up to attacksCount, e.g. 8 total minus 2 adjacent and 3 player hits gives 3
            // more. A negative count runs no loop.
            int count = this._salve.attacksCount - hits.Count;

            for (int i = 0; i < count; i++)
                yield return GetSalveHit(hits);
        }

        /// <summary>
        /// Candidates exclude existing hit areas, their neighbours and the boss's node. There are
        /// up to 100 tries, and a rejected candidate's nodes are removed so later tries differ. The
        /// last candidate is still added after the loop even if it failed CheckDistance. A null
        /// candidate adds nothing.
        /// </summary>
        private IEnumerator GetSalveHit(List<DelayedHit> hits)
        {
            using (hits.PoolMergedAoe(out var hitNodes))
            using (Context.Graph.PoolNeighbours(hitNodes, out var excluded))
            using (Context.Graph.PoolAllNodes(out var all))
            using (var wrap = PoolableWrapper<DelayedHit>.Pool())
            {
                all.RemoveRange(hitNodes);
                all.RemoveRange(excluded);
                all.Remove(Context.CurrentNode);

                for (int i = 0; i < 100; i++)
                {
                    yield return BossAttackHelper.GetHit(Context, this._salve.weapon, all, wrap);

                    if (CheckDistance(wrap.value, hits))
                        break;

                    if (wrap.value != null)
                        all.RemoveRange(wrap.value.nodes);
                }

                hits.AddNotNullNoDuplicate(wrap.value);
            }
        }

        /// <summary>
        /// Rejects a null hit, or one with any node closer than distance 2 to an existing hit's
        /// area. So adjacent or overlapping areas fail, e.g. a distance of 1 returns false.
        /// </summary>
        private bool CheckDistance(DelayedHit hit, List<DelayedHit> hits)
        {
            if (hit == null)
                return false;

            using (hits.PoolMergedAoe(out var nodes))
                foreach (var newNode in hit.nodes)
                    foreach (var node in nodes)
                        if (newNode.Distance(node) < 2)
                            return false;
            return true;
        }

        /// <summary>
        /// Only while the boss has the bonus status: adds salvePlayerTargets extra hits that carry
        /// salveStatus.
        /// </summary>
        private void FillSalveBonus(List<DelayedHit> hits)
        {
            if (!Context.ONeil.HasStatus(_bonus.status))
                return;

            using (Context.GetStatusHits(this._salve.weapon, this._bonus.salveStatus, this._bonus.salvePlayerTargets, out var hitsBonus))
                hits.AddRange(hitsBonus);
        }

        /// <summary>
        /// The animation runs alongside the hits; impacts start after framesBeforeAttack, and the
        /// method then waits for the animation to end.
        /// </summary>
        private IEnumerator PerformSalve()
        {
            Context.PlayCurrentPosition(this._salve.sfx);
            var anim = CoroutineHelper.StartCoroutine(Context.PlayAnim(this._salve.anim, null));

            yield return Tick.WaitForFrames(this._salve.framesBeforeAttack);

            yield return Context.PerformDelayedHits(this._salve.weapon, this._salve.randomDelay, this._salve.impactFx);
            yield return anim;
        }

        // Machine Gun
        private IEnumerator PrepareMachineGun()
        {
            using (Context.Graph.PoolNeighbours(Context.CurrentNode, out var neighbours))
            using (PoolableDictionary<Node, float>.Pool(out var scores))
            using (PoolableList<DelayedHit>.Pool(out var hits))
            {
                CleanDelayedHits();

                foreach (var node in neighbours)
                {
                    using (var hit = Context.GetAttack(this._machineGun.weapon, node))
                    {
                        RemoveEnemynodes(hit.AoeContext.Nodes);

                        scores[node] = hit.AoeContext.Nodes.Count <= this._machineGun.minimumAoeSize
                            ? int.MinValue
                            : BossAttackHelper.GetMalus(this.Context, hit);
                    }
                }
                neighbours.Shuffle();
                neighbours.Sort(scores, true);

                // The bonus count replaces the base count rather than adding to it. Either is
                // capped by the number of neighbours, e.g. 5 bonus hits with 4 neighbours gives 4.
                int hitsCount = Context.ONeil.HasStatus(this._bonus.status)
                  ? this._bonus.machineGunHits
                  : this._machineGun.hitsCount;

                int count = Mathf.Min(hitsCount, neighbours.Count);

                for (int i = 0; i < count; i++)
                {
                    var hit = this.Context.GetDelayedHit(this._machineGun.weapon, neighbours[i]);

                    // Enemy and destructible nodes are also stripped from the final hit's nodes,
                    // not only from the scoring area.
                    this.RemoveEnemynodes(hit.nodes);

                    hits.Add(hit);
                }

                yield return Context.delayedHits.AnnounceDelayedHits(hits);
            }
        }

        /// <summary>
        /// Enemy and destructible nodes are copied into forbiddenNodes for the whole volley and
        /// cleared after the last shot. Pending hits are cleared after the attacks are pooled. Each
        /// attack is then made live, animated in its direction, delayed by framesBeforeFire,
        /// voiced, and performed one after another.
        /// </summary>
        private IEnumerator PerformMachineGun()
        {
            using (PoolEnemyNodes(out var nodes))
            {
                this._machineGun.forbiddenNodes.GetValue.Synchronize(nodes);
            }

            using (Context.PoolAttacks(this._machineGun.weapon, out var attacks))
            {
                CleanDelayedHits();

                foreach (var attack in attacks)
                {
                    attack.SetIsDummy(false, true);

                    Context.ONeil.PlayAnim(this._machineGun.anim, attack.Direction);
                    yield return Tick.WaitForFrames(this._machineGun.framesBeforeFire);
                    Context.PlayCurrentPosition(this._machineGun.attackSfx);
                    yield return Context.PerformAttack(attack);
                }
                attacks.FreeAndClear();
            }

            this._machineGun.forbiddenNodes.GetValue.Clear();
        }

        private void RemoveEnemynodes(List<Node> aoe)
        {
            using (PoolEnemyNodes(out var nodes))
            {
                foreach (var node in nodes)
                {
                    aoe.Remove(node);
                }
            }
        }

        /// <summary>
        /// The returned poolable owns nodes, so the caller must dispose it. Destructible prop nodes
        /// are appended to the enemy nodes without nulls or duplicates.
        /// </summary>
        private PoolableList<Node> PoolEnemyNodes(out List<Node> nodes)
        {
            var poolable = Context.enemyParty.PoolNodes(out nodes);
            using (Context.Graph.PoolPropModules<Destructible>(out var destroyables))
            using (destroyables.PoolNodes(out var destroyableNodes))
                nodes.AddRangeNotNullNoDuplicate(destroyableNodes);

            return poolable;
        }

        /// <summary>
        /// Settings used while the boss has the bonus status: extra salve targets with their
        /// status, and a larger machine gun hit count.
        /// </summary>
        [System.Serializable]
        private struct SBonus
        {
            public Status status;
            public int salvePlayerTargets;
            public Status salveStatus;
            public int machineGunHits;
            public AoEPatron machineGunAoe;
        }

        /// <summary>
        /// distanceFromPlayers holds the inclusive-or-not range checked by IsInRange, and
        /// distanceFromOneil is the minimum distance from Context.Distance.
        /// </summary>
        [System.Serializable]
        private struct SJump
        {
            public SpecialSpawnData spawnPoint;
            public int distanceFromOneil;
            public Vector2Int distanceFromPlayers;
            public Rentetor.Tools.Audio.AudioEvent sfx;
            [Header("Anim")]
            public string anim;
            public string animOut;
            public Rentetor.Tools.Audio.AudioEvent sfxOut;
            public int framesBeforeReappear;
        }

        /// <summary>
        /// hitsCount is also the count RemoveAttackBonus trims back to, and minimumAoeSize is the
        /// largest cleaned area that still scores int.MinValue.
        /// </summary>
        [System.Serializable]
        private struct SMachineGun
        {
            public WeaponSheet weapon;
            public int hitsCount;
            public int minimumAoeSize;
            public string anim;
            public int framesBeforeFire;
            public NodeListValue forbiddenNodes;
            public Rentetor.Tools.Audio.AudioEvent attackSfx;
        }

        /// <summary>
        /// attacksCount caps the ordinary salve hits, and bonus hits come on top. randomDelay is
        /// passed to PerformDelayedHits along with impactFx.
        /// </summary>
        [System.Serializable]
        private struct SSalve
        {
            public WeaponSheet weapon;
            public int attacksCount;
            public int hitsAdjacentToOneil;
            public Vector2Int randomDelay;
            public FxSortHandle impactFx;
            [Header("Anim")]
            public string anim;
            public int framesBeforeAttack;
            public Rentetor.Tools.Audio.AudioEvent sfx;
        }
    }
}
