/*
 * Runs a boss's totems on a tactic map: it places totem props from addressable tiles, switches
 * between a canine kind and a phoenix kind, and resolves their attacks each turn. The current kind
 * is the flag in Context.saveableData, so nearly every coroutine first loads that kind's tile and
 * pools the props that carry it to find the live totems. Each load handle is released once the
 * work is done. Prepare announces spawn targets on even turns, and Perform spawns on odd turns and
 * swaps the kind on even ones. Init and Save/Restore keep the kind flag and the saved totem list
 * in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Tilemaps;

namespace Rentetor.MetalSlug.Bosses.Paqar
{
    /// <summary>
    /// Serialized inspector data plus a runtime Context; Context must be assigned before Init or
    /// any coroutine, because they all read it.
    /// </summary>
    [System.Serializable]
    public class PaqarTotems
    {
        [System.Serializable]
        public class SpawnConfig
        {
            // Config
            public int                    maxTotems              = 3;
            public int                    maxTotemsSpawn         = 2;
            public int                    initialTotemsAmount    = 2;
            public bool                   firstTotemTypeIsCanine = true;
            /// <summary>
            /// Base name only; TryGetTotemTilemap appends the node's altitude first, e.g.
            /// "Totems2", then "Totems1", "Totems0", and finally the bare name.
            /// </summary>
            public string                 totemTilemapName       = "Totems";
            /// <summary>
            /// initialSpawnPoint alone feeds InitialSpawn, while later waves draw from both point
            /// sets merged.
            /// </summary>
            public SpecialSpawnData          spawnPoint;
            public SpecialSpawnData          initialSpawnPoint;
            /// <summary>
            /// Its announced delayed hits mark spawn targets, and their merged area becomes the
            /// nodes SpawnPerform fills.
            /// </summary>
            public WeaponSheet               oneShotWeapon;
            public LocalizedStringHandler    feedback;
            public AudioEvent                spawnSfx;
            public float                     delayAfterSpawn        = 1f;
            
            // F/X
            [Header("Animations")]
            public string                    spawnAnim              = "invoc";
            public string                    swapAnim               = "swap";
            /// <summary>
            /// Both are frame counts waited through Tick.WaitForFrames in InvocFx: first before any
            /// fx, then between successive fxs.
            /// </summary>
            public int                       delayBeforePlayFxs     = 15;
            public int                       fxDelay                = 2;
            /// <summary>
            /// Also played by Spawn for every new, non-restored totem, not only during swaps.
            /// </summary>
            public FxSortHandle              swapFx;
            public AudioEvent                swapSfx;
            public List<FxSortHandle>        invocFxs;
        }
        
        [System.Serializable]
        public abstract class AttackConfig
        {
            public WeaponSheet       weapon;
            public AudioEvent        attackSfx;
        }
        
        [System.Serializable]
        public class CanineConfig: AttackConfig
        {
            public AssetReferenceT<MsTile> tileRef;
            public AudioEvent              spawnSfx;

            /// <summary>
            /// Applied to each player a canine targets in CaninesPrepare, and passed to
            /// ClearDelayedHits in CaninesPerform.
            /// </summary>
            public Status                  status;
            /// <summary>
            /// Frame range for the random wait before each attack; the phoenix coroutines read this
            /// canine range too.
            /// </summary>
            public Vector2Int              randomAttackDelay;
            public FxSortHandle            impact;
            public AudioEvent              impactSfx;
        }
        
        [System.Serializable]
        public class PhoenixConfig : AttackConfig
        {
            [HideInInspector]
            public AssetReferenceT<MsTile> tileRef;
            public AudioEvent              spawnSfx;
            
            /// <summary>
            /// Passed to PoolUnitsWithDamage so that enemies damaged on this characteristic are
            /// picked ahead of the others.
            /// </summary>
            public Characteristic          health;
            /// <summary>
            /// When true, PhoenixPrepare only announces and PhoenixPerform strikes; when false,
            /// PhoenixPrepare strikes at once and PhoenixPerform returns immediately.
            /// </summary>
            public bool                    isDelayedHit;
            public FxSortHandle            impact;
            public AudioEvent              impactSfx;
        }
        
        [System.Serializable]
        public class Narration
        {
            public BossMargaretReaction    swap;
            public BossMargaretReaction    spawn;
        }

        [SerializeField]
        private SpawnConfig                _spawn;
        [SerializeField]
        private CanineConfig               _canineTotem;
        [SerializeField]
        private PhoenixConfig              _phoenixTotem;
        [SerializeField]        
        private Narration                  _narration;
        
        internal AssetReferenceT<MsTile>   CanineTileRef      => _canineTotem.tileRef;
        internal AssetReferenceT<MsTile>   PhoenixTileRef     => _phoenixTotem.tileRef;
        internal PaqarContext              Context            { get; set; }
        
        /// <summary>
        /// Overwrites whatever kind is stored in saveableData, so calling it after saved data is
        /// loaded resets the kind to the configured first one.
        /// </summary>
        public void Init() 
        {
            Context.saveableData.currentTotemTypeIsCanine = _spawn.firstTotemTypeIsCanine;
        }
        
        /// <summary>
        /// Spawns the initial totems
        /// </summary>
        public IEnumerator InitialSpawn() 
        {
            GetCurrentTotemTileRef(out AssetReferenceT<MsTile> tileRef, out AudioEvent spawnSfx);
            
            var tileLoadOperation = Addressables.LoadAssetAsync<MsTile>(tileRef.RuntimeKey);
            yield return tileLoadOperation;
            
            using (Context.Graph.PoolPropsWithTile(tileLoadOperation.Result, out List<Prop> propsPool))
            using (Context.Graph.PoolSpecialSpawnPoints(_spawn.initialSpawnPoint, false, out List<Node> spawnNodes))
            {
                // New totems fill up to initialTotemsAmount, counting those already standing, and
                // are limited by free initial nodes; with 2 wanted, 0 standing and 5 nodes, two
                // spawn. A negative count skips the loop but still plays the summon animation.
                int spawnCount = _spawn.initialTotemsAmount - propsPool.Count;
                spawnCount = Mathf.Min(spawnCount, spawnNodes.Count);
                // Fx
                yield return InvocFx(spawnCount);

                for (int i = 0;i < spawnCount; i++)
                {
                    // PopRandom removes the node from the pool, so two totems never share a node.
                    Node node = spawnNodes.PopRandom();
                    yield return Context.Graph.FocusNode(Context.flow, node);
                    Spawn(tileLoadOperation.Result, spawnSfx, node);
                    yield return new RentetorWaitForSeconds(_spawn.delayAfterSpawn);
                }
            }
            
            Addressables.Release(tileLoadOperation);
        }

        public IEnumerator Prepare() 
        {
            // On odd turns no spawn targets are announced, but existing totems still prepare their
            // attacks.
            if (Context.Turn % 2 == 0)
            {
                yield return SpawnPrepare();
            }
            yield return TotemsPrepare();
        }
        
        public IEnumerator Perform() 
        {
            // Existing totems resolve first, then odd turns fill the announced spawn nodes and
            // even turns convert every totem to the other kind.
            int turn = Context.Turn % 2;
            yield return TotemsPerform();
            if (turn == 1)
            {
                yield return SpawnPerform();
            }
            else
            {
                yield return Swap();
            }
        }
        
        public IEnumerator Swap()
        {
            yield return Context.FocusAndPlayAnim(_spawn.swapAnim);
            
            GetCurrentTotemTileRef(out AssetReferenceT<MsTile> tileRef, out AudioEvent spawnSfx);
            GetOtherTotemTileRef(out AssetReferenceT<MsTile> newTileRef, out AudioEvent newSpawnSfx);
            
            var tileLoadOperation    = Addressables.LoadAssetAsync<MsTile>(tileRef.RuntimeKey);
            
            yield return tileLoadOperation;
            
            var newTileLoadOperation = Addressables.LoadAssetAsync<MsTile>(newTileRef.RuntimeKey);
            
            yield return newTileLoadOperation;

            // Flipping here does not change which props are found below, because the pool uses the
            // old tile loaded above, not the flag.
            Context.saveableData.currentTotemTypeIsCanine = !Context.saveableData.currentTotemTypeIsCanine;
            
            using (Context.Graph.PoolPropsWithTile(tileLoadOperation.Result, out List<Prop> propsPool))
            {
                foreach (Prop totem in propsPool)
                {
                    Node node = totem.Origin;
                    yield return Context.Graph.FocusNode(Context.flow, node); 
                    yield return new RentetorWaitForSeconds(_spawn.delayAfterSpawn);
                    CoroutineHelper.StartCoroutine(Context.Play(_spawn.swapFx, node));
                    // Lets the swap fx coroutine start one frame before the old prop disappears
                    // under it.
                    yield return null;
                    // The new prop takes the old one's origin node; Spawn records it, and Save
                    // later rebuilds the list from active props only.
                    Context.Graph.DeactivateProp(totem);
                    Spawn(newTileLoadOperation.Result, newSpawnSfx, node);
                    yield return new RentetorWaitForSeconds(_spawn.delayAfterSpawn);
                }
            }
            
            Addressables.Release(tileLoadOperation);
            Addressables.Release(newTileLoadOperation);
            yield return  Context.MargaretReaction(_narration.swap);
        }
        
        /// <summary>
        /// Blocks on WaitForCompletion so the saved list is rebuilt within the same call; only
        /// active props of the current kind are stored.
        /// </summary>
        public void Save()
        {
            GetCurrentTotemTileRef(out AssetReferenceT<MsTile> tileRef, out _);
            var operation = Addressables.LoadAssetAsync<MsTile>(tileRef.RuntimeKey);
            operation.WaitForCompletion();
            using (Context.Graph.PoolPropsWithTile(operation.Result, out List<Prop> propsPool))
            {
                Context.saveableData.ClearTotems();
                
                // Save propsPool
                foreach (Prop prop in propsPool)
                {
                    if(prop.Active)
                        Context.saveableData.AddTotem(prop);
                }
            }
            Addressables.Release(operation);
        }
        
        /// <summary>
        /// Uses the current kind's tile for every entry, so the saved kind flag must be restored
        /// before this runs.
        /// </summary>
        public IEnumerator Restore()
        {
            GetCurrentTotemTileRef(out AssetReferenceT<MsTile> tileRef, out _);
            var tileLoadOperation = Addressables.LoadAssetAsync<MsTile>(tileRef.RuntimeKey);
            yield return tileLoadOperation;
            foreach (var totemData in Context.saveableData.spawnedTotems)
            {
                // Entries without nodes are skipped; otherwise the first node is the spawn
                // position.
                if (totemData.nodes.IsNullOrEmpty()) continue;
                Node node = Context.Graph.GetNodeByCoordinates(totemData.nodes[0]);
                // restore = true suppresses fx and sound and keeps the entry from being added to
                // the saved list a second time.
                Spawn(tileLoadOperation.Result, null, node, true);
                Context.tacticMapFactory.RestorePropFallbacks(Context.Graph, totemData);
                yield return Context.tacticMapFactory.RestoreProp(Context.Graph, totemData);
            }
            Addressables.Release(tileLoadOperation);
        }

        public IEnumerator SpawnPrepare()
        {
            // Clearing first keeps a repeated prepare from stacking a second set of spawn
            // announcements.
            Context.ClearDelayedHits(_spawn.oneShotWeapon);
            
            GetCurrentTotemTileRef(out AssetReferenceT<MsTile> tileRef, out _);
            var tileLoadOperation    = Addressables.LoadAssetAsync<MsTile>(tileRef.RuntimeKey);
            
            yield return tileLoadOperation;
            
            using (PoolSpawnTargets(tileLoadOperation.Result, out List<Node> targets))
            {
                foreach (Node target in targets)
                {
                    
                    DelayedHit delayedHit = Context.GetDelayedHit(_spawn.oneShotWeapon, target);
                    yield return Context.delayedHits.AnnounceDelayedHit(delayedHit);
                    yield return CharacterFeedback.Feedback(_spawn.feedback, target.ElevatedPosition);
                }
            }
            
            Addressables.Release(tileLoadOperation);
        }
        
        public IEnumerator SpawnPerform()
        {
            GetCurrentTotemTileRef(out AssetReferenceT<MsTile> tileRef, out AudioEvent spawnSfx);
            var tileLoadOperation = Addressables.LoadAssetAsync<MsTile>(tileRef.RuntimeKey);
            
            yield return tileLoadOperation;
            
            // The announced hits are read back and their areas merged into one node list; they are
            // then cleared so they do not also fire as ordinary hits.
            using (Context.PoolDelayedHits(_spawn.oneShotWeapon, out List<DelayedHit> delayedHits))
            using (delayedHits.PoolMergedAoe(out List<Node> aoe))
            {
                Context.ClearDelayedHits(_spawn.oneShotWeapon);
                yield return InvocFx(aoe.Count);

                foreach (Node node in aoe)
                {
                    yield return Context.Graph.FocusNode(Context.flow, node);            
                    
                    // Any character on the target node is killed before the totem is placed on it.
                    if (Context.Graph.TryFindCharacterOnNode(node, out var c))
                    {
                        c.KillImmediate(c.IsPlayer());
                    }
                    
                    Spawn(tileLoadOperation.Result, spawnSfx, node);
                    yield return new RentetorWaitForSeconds(_spawn.delayAfterSpawn);
                }

                // Runs over the whole merged area after every totem is placed.
                yield return BossAttackHelper.KillUnitsAndReplaceBodies(Context, aoe);
            }
            
            Addressables.Release(tileLoadOperation);
            yield return Context.MargaretReaction(_narration.spawn);
        }
        
        /// <summary>
        /// Returns the pool that owns targets, so the caller must dispose it; the inner pools are
        /// released when this block ends.
        /// </summary>
        private PoolableList<Node> PoolSpawnTargets(MsTile tile, out List<Node> targets)
        {
            using (Context.Graph.PoolPropsWithTile(tile, out List<Prop> props))
            using (Context.Graph.PoolSpecialSpawnPoints(_spawn.spawnPoint, true, out List<Node> allSpots))
            using (Context.Graph.PoolSpecialSpawnPoints(_spawn.initialSpawnPoint, true, out List<Node> initialSpawnPoints))
            using (PoolableList<Node>.Pool(out List<Node> filteredSpots))
            using (PoolableList<DelayedHit>.Pool(out List<DelayedHit> delayedHits))
            {
                // Merges the initial points into the regular spawn points, skipping nulls and
                // nodes already present.
                allSpots.AddRangeNotNullNoDuplicate(initialSpawnPoints);
                
                // Remove any destructible
                for(int i = allSpots.Count - 1; i >= 0; i--)
                {
                    if (Context.Graph.TryFindPropModule<Destructible>(allSpots[i], out _))
                    {
                        allSpots.RemoveAt(i);
                    }
                }
                
                var pool  = PoolableList<Node>.Pool(out targets);
                    
                CharacterInstance c = null;
                // Nodes without an enemy go to filteredSpots; the RemoveRange below leaves only
                // enemy-occupied nodes in allSpots.
                foreach (Node spot in allSpots)
                {
                    if(!Context.Graph.TryFindEnemyOnNode(spot, ref c))
                    {
                        filteredSpots.Add(spot);
                    }
                }
                
                allSpots.RemoveRange(filteredSpots);
                filteredSpots.Shuffle();
                allSpots.Shuffle();
                
                // Enemy-free nodes come first, each group shuffled on its own, so the trim below
                // drops occupied nodes before free ones.
                targets.AddRange(filteredSpots);
                targets.AddRange(allSpots);
            
                // Current totems limit
                // --------------------
                int spawnCount = _spawn.maxTotems - props.Count;
                spawnCount = Math.Min(spawnCount, _spawn.maxTotemsSpawn);
            
                while(targets.Count > spawnCount)
                {
                    targets.RemoveLast();
                }
                
                return pool;
            }
        }

        /// <summary>
        /// Focuses the boss, plays the sound and starts the animation in parallel, then plays one
        /// fx per spawn, fxDelay frames apart, and finally waits for the animation to end.
        /// </summary>
        private IEnumerator InvocFx(int spawnCount)
        {
            yield return Context.Focus();
            Context.PlayCurrentPosition(_spawn.spawnSfx);
            var anim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_spawn.spawnAnim));
            yield return Tick.WaitForFrames(_spawn.delayBeforePlayFxs);

            // A random starting offset varies which fx comes first; index i + fxOffset is passed
            // to GetModulo, so offset 2 gives indices 2, 3, 4 and so on.
            int fxOffset = RandomHelper.RandomRange(0, _spawn.invocFxs.Count);
            for (int i = 0; i < spawnCount; i++)
            {
                var fx = _spawn.invocFxs.GetModulo(i + fxOffset);
                CoroutineHelper.StartCoroutine(Context.Play(fx));
                yield return Tick.WaitForFrames(_spawn.fxDelay);
            }
            yield return anim;
        }

        public void InvocFxs()
        {
            // Starts the sequence with a count of 10 and returns without waiting for it.
            CoroutineHelper.StartCoroutine(InvocFx(10));
        }

        public IEnumerator TotemsPrepare()
        {
            // Canines act before phoenixes in both phases.
            yield return CaninesPrepare();
            yield return PhoenixPrepare();
        }
        
        public IEnumerator TotemsPerform()
        {
            yield return CaninesPerform();
            yield return PhoenixPerform();
        }
        
        /// <summary>
        /// Each canine totem targets one distinct living player, since PopRandom removes the pick;
        /// two totems with three players gives two targets. Statuses are added and all hits are
        /// announced together.
        /// </summary>
        public IEnumerator CaninesPrepare()
        {
            var tileLoadOperation = Addressables.LoadAssetAsync<MsTile>(_canineTotem.tileRef.RuntimeKey);
            yield return tileLoadOperation;

            List<Prop> props;
            using (Context.Graph.PoolPropsWithTile(tileLoadOperation.Result, out props))
            {
                List<CharacterInstance> players;
                using (Context.playerParty.PoolActualPlayerUnitsAlive(out players))
                using (PoolableList<DelayedHit>.Pool(out var delayedHits))
                {
                    int max = Mathf.Min(props.Count, players.Count);
                    for (int i = 0; i < max; i++)
                    {
                        var target = players.PopRandom();
                        target.AddStatus(null, _canineTotem.status);
                        var delayedHit = Context.GetDelayedHit(_canineTotem.weapon, target);
                        delayedHits.Add(delayedHit);
                    }
                
                    yield return Context.delayedHits.AnnounceDelayedHits(delayedHits);
                }
            }
            
            Addressables.Release(tileLoadOperation);
        }
        
        public IEnumerator CaninesPerform()
        {
            // Resolves the attacks announced by CaninesPrepare, each after its own random frame
            // delay with impact fx and sound.
            using (Context.PoolAttacks(_canineTotem.weapon, out var attacks))
            using (attacks.PoolAoeNodes(out var nodes))
            {
                // To clear any potential dupes
                Context.ClearDelayedHits(_canineTotem.weapon, _canineTotem.status);
                foreach (var attack in attacks)
                {
                    // Fx
                    var delay = RandomHelper.RandomRange(_canineTotem.randomAttackDelay);
                    yield return Tick.WaitForFrames(delay);

                    CoroutineHelper.StartCoroutine(Context.Play(_canineTotem.impact, attack.Pivot));
                    Context.Play(_canineTotem.impactSfx, attack.Pivot);
                    yield return Context.PerformAttack(attack);
                }
                // Releases the attack contexts collected in the pool once they have all been
                // performed.
                attacks.FreeAndClear();
            }
        }
        
        /// <summary>
        /// Phoenix totems target members of the enemy party, which is the boss's side, one member
        /// per totem.
        /// </summary>
        public IEnumerator PhoenixPrepare()
        {
            var tileLoadOperation = Addressables.LoadAssetAsync<MsTile>(_phoenixTotem.tileRef.RuntimeKey);
            yield return tileLoadOperation;

            List<Prop> props;
            using (Context.Graph.PoolPropsWithTile(tileLoadOperation.Result, out props))
            using (Context.enemyParty.Instances.PoolUnitsWithDamage(_phoenixTotem.health, out var targets))
            using (Context.enemyParty.Instances.Pool(out var others))
            using (PoolableList<CharacterInstance>.Pool(out var all))
            {
                // Damaged units come first in random order, then the rest, with duplicates
                // dropped; two totems and five units target the first two of that order.
                targets.Shuffle();
                all.AddRangeNotNullNoDuplicate(targets);
                others.Shuffle();
                all.AddRangeNotNullNoDuplicate(others);
                
                int max = Mathf.Min(props.Count, all.Count);
                for (int i = 0; i < max; i++)
                {
                    Node target = all[i].CurrentNode;
                    if (_phoenixTotem.isDelayedHit)
                    {
                        yield return Context.AnnounceDelayedHit(_phoenixTotem.weapon, target);
                    }
                    else
                    {
                        var delay = RandomHelper.RandomRange(_canineTotem.randomAttackDelay);
                        yield return Tick.WaitForFrames(delay);
                        // In immediate mode the attack is built, performed and disposed right
                        // here, so PhoenixPerform has nothing left to do.
                        using (var attack = Context.GetAttack(_phoenixTotem.weapon, target))
                        {
                            yield return PhoenixAttack(attack);
                        }
                    }
                }
            }
        
            Addressables.Release(tileLoadOperation);
        }
        
        public IEnumerator PhoenixPerform()
        {
            if (!_phoenixTotem.isDelayedHit)
                yield break;
            
            using (Context.PoolAttacks(_phoenixTotem.weapon, out var attacks))
            using (attacks.PoolAoeNodes(out var nodes))
            {
                // Announcements are cleared before striking so they do not also resolve elsewhere.
                Context.ClearDelayedHits(_phoenixTotem.weapon);
                foreach (var attack in attacks)
                {
                    // Fx
                    var delay = RandomHelper.RandomRange(_canineTotem.randomAttackDelay);
                    yield return Tick.WaitForFrames(delay);

                    yield return PhoenixAttack(attack);
                }
                attacks.FreeAndClear();
            }
        }
        
        /// <summary>
        /// Shared by the immediate and delayed phoenix paths: it starts the impact fx, plays the
        /// impact sound, then waits for the attack.
        /// </summary>
        private IEnumerator PhoenixAttack(AttackContext attack)
        {
            CoroutineHelper.StartCoroutine(Context.Play(_phoenixTotem.impact, attack.Pivot));
            Context.Play(_phoenixTotem.impactSfx, attack.Pivot);
            yield return Context.PerformAttack(attack);
        }
        
        /// <summary>
        /// Picks the tile and spawn sound of the kind named by the saved flag; GetOtherTotemTileRef
        /// returns the opposite pair.
        /// </summary>
        private void GetCurrentTotemTileRef(out AssetReferenceT<MsTile> tile, out AudioEvent spawnSfx)
        {
            if (Context.saveableData.currentTotemTypeIsCanine)
            {
                tile     = _canineTotem.tileRef;
                spawnSfx = _canineTotem.spawnSfx;
            }
            else
            {
                tile     = _phoenixTotem.tileRef;
                spawnSfx = _phoenixTotem.spawnSfx;
            }
        }
        
        private void GetOtherTotemTileRef(out AssetReferenceT<MsTile> tile, out AudioEvent spawnSfx)
        {
            if (Context.saveableData.currentTotemTypeIsCanine)
            {
                tile     = _phoenixTotem.tileRef;
                spawnSfx = _phoenixTotem.spawnSfx;
            }
            else
            {
                tile     = _canineTotem.tileRef;
                spawnSfx = _canineTotem.spawnSfx;
            }
        }
        
        /// <summary>
        /// Places a totem prop on the node's totem tilemap, or logs an error and returns null if no
        /// such tilemap exists.
        /// </summary>
        private Prop Spawn(MsTile tile, AudioEvent spawnSfx, Node node, bool restore = false)
        {
            if (!TryGetTotemTilemap(node, out var tilemap)) 
            {
                Debug.LogError($"Paqar could not find a tilemap for totems for node {node}!");
                return null;
            }
            var propInstance = Context.tacticMapFactory.SpawnProp(Context.Graph, Context.propModuleConfigTable, tilemap, tile, node);
            // A new totem plays fx and sound and is added to the saved list; a restored one is
            // already in that list.
            if(!restore) // only add props and play animations if we are spawning a new one
            {
                CoroutineHelper.StartCoroutine(Context.Play(_spawn.swapFx, node));
                Context.Play(spawnSfx, node);
                Context.saveableData.AddTotem(propInstance);
            }
            return propInstance;
        }

        private bool TryGetTotemTilemap(Node node, out Tilemap tilemap)
        {
            // Searches downward from the node's altitude; at altitude 2 it tries suffixes 2, 1 and
            // 0, then the bare name, and a negative altitude goes straight to the bare name.
            int altitude = node.GetAltitude();
            while (altitude >= 0)
            {
                var tilemapName = _spawn.totemTilemapName + altitude;
                if(Context.Graph.TryGetTilemapByNameOnNode(node, tilemapName, out tilemap)) 
                    return true;
                altitude--;
            }
            return Context.Graph.TryGetTilemapByNameOnNode(node, _spawn.totemTilemapName, out tilemap);
        }

    }
}
