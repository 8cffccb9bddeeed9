/*
 * Runs a boss's two alternating attacks on a tactical map: a jump that crushes a neighbouring
 * special-spawn node, and lightning strikes on nodes just outside the bounds of the nodes the
 * context supplies. Prepare picks the attack from turn parity and announces delayed hits through
 * the shared PaqarContext. Perform does not check the turn: it runs the crush if a move-weapon hit
 * is pending and otherwise the thunder. Each prepare and perform step first clears earlier delayed
 * hits. Node lists are borrowed through Pool methods and returned when the handle they hand back
 * is disposed.
 */
using System.Collections;
using System.Collections.Generic;

using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.MetalSlug.Weapons;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Localization;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap.Attack;

using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.MetalSlug.Bosses.Paqar{
    [System.Serializable]
    public class PaqarAttack {
        #region CONFIGS
        /// <summary>
        /// The weapon is the key under which delayed hits are announced, looked up and cleared
        /// through the context.
        /// </summary>
        private abstract class AttackConfig{
            public WeaponSheet weapon;
        }
        [System.Serializable]
        private class MoveConfig:AttackConfig{
            public SpecialSpawnData moveTarget;
            public float speed = 10;
            public LocalizedStringHandler feedback;
            public AudioEvent jumpSfx;
            public AudioEvent landSfx;
        }
        [System.Serializable]
        private class ThunderConfig:AttackConfig{
            public NodeListValue forbiddenNodes;
            public int hitsCount = 2;
            public int minimumAoeSize = 2;
            public string anim = "lightning";
            public FxSortHandle impact;
            public AudioEvent attackSfx;
            public AudioEvent impactSfx;
            /// <summary>
            /// Frames to wait after the lightning animation starts before the attacks are launched,
            /// so the strikes follow the animation.
            /// </summary>
            public int framesBeforeFire = 20;
        }
        #endregion
        #region PROPERTIES
        [SerializeField] private MoveConfig _move;
        [SerializeField] private ThunderConfig _thunder;
        /// <summary>
        /// Pause in seconds added after every Prepare and Perform.
        /// </summary>
        [SerializeField] private float _delay = 1;
        internal PaqarContext Context {get;set;}
        #endregion
        #region OPERATORS
        public void CleanDelayedHits(){
            Context.ClearDelayedHits(_move.weapon, false);
            Context.ClearDelayedHits(_thunder.weapon, true);
        }
        public IEnumerator Prepare(){
            // Even turns prepare a crush and odd turns a thunder: turn 4 crushes and turn 5
            // strikes.
            if(Context.Turn % 2 == 0){
                yield return CrushPrepare();
            }
            else{
                yield return ThunderPrepare();
            }
            yield return new RentetorWaitForSeconds(_delay);
        }
        public IEnumerator Perform(){
            // Choosing by pending move hits means a target set through CrushPrepare(Node) is also
            // carried out. When no move hit is pending, ThunderPerform runs and exits at once if
            // no thunder hit is pending either.
            if(Context.HasDelayedHits(_move.weapon)){
                yield return CrushPerform();
            }
            else{
                yield return ThunderPerform();
            }
            yield return new RentetorWaitForSeconds(_delay);
        }
        public IEnumerator CrushPrepare(){
            CleanDelayedHits();
            // The using block keeps the pooled candidate list alive across both yields until the
            // feedback has been shown.
            using(PoolCrushCandidates(out var candidates)){
                var target = candidates.Random();
                yield return Context.AnnounceDelayedHit(_move.weapon, target);
                yield return CharacterFeedback.Feedback(_move.feedback, target.ElevatedPosition);
            }
        }
        /// <summary>
        /// Announces a crush on a chosen node, with no candidate search and no feedback text.
        /// </summary>
        public IEnumerator CrushPrepare(Node target){
            CleanDelayedHits();
            yield return Context.AnnounceDelayedHit(_move.weapon, target);
        }
        public IEnumerator CrushPerform(){
            // The pivot is read before CleanDelayedHits, because clearing removes the hit it comes
            // from.
            if(!Context.TryGetFirstHit(_move.weapon, out var fire)){
                yield break;
            }
            var target = fire.pivot;
            CleanDelayedHits();
            yield return Context.flow.FocusBoss();
            
            Context.PlayCurrentPosition(_move.jumpSfx);
            // The boss rises first and the camera then moves to the target, so the landing sound
            // and crush play where the player is looking.
            yield return Context.instance.Elevate(_move.speed);
            yield return Context.flow.FocusNode(target);
            Context.Play(_move.landSfx, target);
            yield return Context.instance.Crush(Context.Graph, target, _move.speed);
            // The borrowed node list stays out of the pool until KillUnitsAndReplaceBodies
            // finishes, since it is disposed only when the coroutine ends.
            using var _released = Context.PoolNodes(out var list);
            yield return BossAttackHelper.KillUnitsAndReplaceBodies(Context, list);
            
        }
        /// <summary>
        /// Maps each special spawn's id, as a string, to its node, leaving out the boss's current
        /// node. With reachableOnly set, only ids in the current spawn's nextIds are kept. A
        /// repeated id overwrites the earlier entry. The caller must dispose the returned handle to
        /// release ids.
        /// </summary>
        public PoolableDictionary<string, Node> PoolCrushTargets(bool reachableOnly, out Dictionary<string, Node> ids){
            using var _released = Context.Graph.PoolSpecialSpawnDatas(_move.moveTarget, true, out var datas);
            var _returned = PoolableDictionary<string, Node>.Pool(out ids);
            // If the current node has no spawn data, an error is logged and a random spawn's links
            // are used instead.
            if(!datas.TryGetValue(Context.CurrentNode , out var data)){
                Debug.LogError("Paqar couldn't find a special spawn for her current node!", Context.controller);
                data = datas.Values.PickRandom();
            }
            foreach(var pair in datas){
                if(pair.Key == Context.CurrentNode){
                    continue;
                }
                if(reachableOnly && !data.nextIds.Contains(pair.Value.id)){
                    continue;
                }
                ids[pair.Value.id.ToString()] = pair.Key;
            }
            return _returned;
        }
        /// <summary>
        /// Gathers every spawn node linked from the current one. The nodes whose crush hits no
        /// enemy or boss are also collected, and when any exist, candidates is synchronized with
        /// that subset. When none exist, all linked nodes remain candidates.
        /// </summary>
        private PoolableList<Node> PoolCrushCandidates(out List<Node> candidates){
            using var _released = Context.Graph.PoolSpecialSpawnDatas(_move.moveTarget, true, out var datas);
            using var _releasedNodes = PoolableList<Node>.Pool(out var nodes);
            if(!datas.TryGetValue(Context.CurrentNode , out var data)){
                Debug.LogError("Paqar couldn't find a special spawn for her current node!", Context.controller);
                data = datas.Values.PickRandom();
            }
            var _returned = PoolableList<Node>.Pool(out candidates);
            foreach(var pair in datas){
                if(!data.nextIds.Contains(pair.Value.id)){
                    continue;
                }
                using(var attack = Context.GetAttack(_move.weapon, pair.Key)){
                    if(attack.CountEnemiesOrBossHit() == 0){
                        nodes.Add(pair.Key);
                    }
                }
                candidates.Add(pair.Key);
            }
            
            if(!nodes.IsNullOrEmpty()){
                candidates.Synchronize(nodes);
            }
            return _returned;
        }
        /// <summary>
        /// Each candidate is scored with its enemy nodes removed from the AoE. A score from
        /// GetMalus is given only when more than minimumAoeSize nodes remain; otherwise the
        /// candidate gets int.MinValue. With minimumAoeSize 2, an AoE left with 2 nodes scores
        /// int.MinValue and one with 3 is scored.
        /// </summary>
        public IEnumerator ThunderPrepare(){
            CleanDelayedHits();
            using(PoolThunderCandidates(out var candidates)){
                using var _free1 = PoolableList<DelayedHit>.Pool(out var puffs);
                using var _free2 = PoolableDictionary<Node, float>.Pool(out var malus);
                foreach(var node in candidates){
                    using var _attack = Context.GetAttack(_thunder.weapon, node);
                    RemoveEnemynodes(_attack.AoeContext.Nodes);
                    malus[node] = _attack.AoeContext.Nodes.Count > _thunder.minimumAoeSize ? BossAttackHelper.GetMalus(Context, _attack) : int.MinValue;
                }
                candidates.Shuffle();
                candidates.Sort(malus, true);
                // With hitsCount 2, four candidates yield two strikes, and a single candidate
                // yields one.
                var count = Mathf.Min(_thunder.hitsCount, candidates.Count);
                for(var i=0; i<count; i++){
                    var attack = Context.GetDelayedHit(_thunder.weapon, candidates[i]);
                    // The announced hit areas are stripped of enemy nodes too, so the warning
                    // matches the AoE that was scored.
                    RemoveEnemynodes(attack.nodes);
                    puffs.Add(attack);
                }
                yield return Context.delayedHits.AnnounceDelayedHits(puffs);
            }
        }
        public IEnumerator ThunderPerform(){
            if(!Context.HasDelayedHits(_thunder.weapon)){
                yield break;
            }
            // The shared forbiddenNodes list is filled with enemy nodes while the strikes run and
            // is cleared once they finish.
            using(PoolEnemyNodes(out var nodes)){
                _thunder.forbiddenNodes.GetValue.Synchronize(nodes);
            }
            // The attacks are pooled before CleanDelayedHits, because they are built from the
            // pending hits that the call removes.
            using(Context.PoolAttacks(_thunder.weapon, out var attacks)){
                using(PoolableList<WaitForRentetorCoroutine>.Pool(out var routines)){
                    CleanDelayedHits();
                    yield return Context.Focus();
                    CoroutineHelper.StartAndAddRoutine(Context.PlayAnim(_thunder.anim), routines);
                    Context.PlayCurrentPosition(_thunder.attackSfx);
                    yield return Tick.WaitForFrames(_thunder.framesBeforeFire);
                    List<Target> hits = default;
                    foreach(var a in attacks){
                        // The camera was already set by Context.Focus. All attacks then start at
                        // once, and each target gets its own impact effect and sound.
                        a.IgnoreCameraFocus = true;
                        CoroutineHelper.StartAndAddRoutine(Context.PerformAttack(a), routines);
                        using var _returned = a.PoolAllTargets(ref hits);
                        foreach(var hit in hits){
                            var node = hit.GetNode();
                            CoroutineHelper.StartCoroutine(Context.Play(_thunder.impact, node));
                            Context.Play(_thunder.impactSfx, node);
                        }
                    }
                    // Waits for the animation and every attack routine, then frees the attacks
                    // before the pools are returned.
                    yield return routines.WaitForRoutines();
                    attacks.FreeAndClear();
                }
            }
            _thunder.forbiddenNodes.GetValue.Clear();
        }
        /// <summary>
        /// Takes the bounds of the context's nodes, flattened to z 0, and probes four nodes around
        /// them. With min (2,3) and max (6,8) it probes (5,9), (7,8), (3,2) and (1,3). Missing or
        /// repeated nodes are skipped, so zero to four candidates result.
        /// </summary>
        private PoolableList<Node> PoolThunderCandidates(out List<Node> candidates){
            BoundsInt bounds = default;
            using var _free2 = Context.PoolNodes(out var relevants);
            using var _free1 = relevants.GetBounds(ref bounds);
            var _free0 = PoolableList<Node>.Pool(out candidates);
            var top = bounds.max.SetZ(0);
            var bottom = bounds.min.SetZ(0);

            var node0 = Context.Graph.GetNodeAt2DCoordinates(top + Vector3Int.up + Vector3Int.left);
            candidates.AddNotNullNoDuplicate(node0);
            var node1 = Context.Graph.GetNodeAt2DCoordinates(top + Vector3Int.right);
            candidates.AddNotNullNoDuplicate(node1);
            var node2 = Context.Graph.GetNodeAt2DCoordinates(bottom + Vector3Int.down + Vector3Int.right);
            candidates.AddNotNullNoDuplicate(node2);
            var node3 = Context.Graph.GetNodeAt2DCoordinates(bottom + Vector3Int.left);
            candidates.AddNotNullNoDuplicate(node3);
            return _free0;
        }
        /// <summary>
        /// Edits the given list in place, and the caller's AoE shrinks with it.
        /// </summary>
        private void RemoveEnemynodes(List<Node> aoe){
            using var _free1 = PoolEnemyNodes(out var nodes);
            foreach(var node in nodes){
                aoe.Remove(node);
            }
        }
        /// <summary>
        /// Collects the origins of props that carry either totem tile, without duplicates, and adds
        /// the nodes of the enemy party's units. Those unit nodes are appended without a duplicate
        /// check. Both tiles are loaded synchronously, which blocks until each Addressables request
        /// completes.
        /// </summary>
        private PoolableList<Node> PoolEnemyNodes(out List<Node> nodes){
            var _free0 = PoolableList<Node>.Pool(out nodes);
            var tile1Ref = Context.Totems.CanineTileRef;
            var tile2Ref = Context.Totems.PhoenixTileRef;
            var tile1request = Addressables.LoadAssetAsync<MsTile>(tile1Ref.RuntimeKey);
            tile1request.WaitForCompletion();
            var tile2request = Addressables.LoadAssetAsync<MsTile>(tile2Ref.RuntimeKey);
            tile2request.WaitForCompletion();
            using(Context.Graph.PoolPropsWithTile(tile1request.Result, out var props1)){
                using(Context.Graph.PoolPropsWithTile(tile2request.Result, out var props2)){
                    using(Context.enemyParty.PoolNodes(out var units)){
                        props1.AddRange(props2);
                        foreach(var item in props1){
                            nodes.AddNotNullNoDuplicate(item.Origin);
                        }
                        nodes.AddRange(units);
                    }
                }
            }
            // The tile handles are released only after the prop lookups that use their results
            // have finished.
            Addressables.Release(tile1request);
            Addressables.Release(tile2request);
            return _free0;
        }
        #endregion
    }
}
