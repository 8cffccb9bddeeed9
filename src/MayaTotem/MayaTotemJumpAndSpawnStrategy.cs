/*
 * Runs one Maya Totem turn as a single coroutine: spawn enemies around the totem, jump it to a new
 * special-spawn node, reveal the spawned enemies, then preview delayed crush and flame attacks at
 * the landing node. Run owns a pooled node list and a pooled node wrapper. The spawn and jump
 * steps fill them, and the reveal and preview steps read them. The boss's jump history excludes
 * destinations already used, is reset when it blocks every destination, and is saved and restored
 * through BossData along with the pending landing node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;
using Values;

namespace Rentetor.MetalSlug.Bosses.MayaTotem
{
    internal class MayaTotemJumpAndSpawnStrategy : MayaTotemStrategy
    {
        [SerializeField] private TacticMapFactory _tacticMapFactory;
        [SerializeField] private SpecialSpawnData _jumpData;
        [SerializeField] private FloatValueRef _jumpDuration;
        [SerializeField] private Vector3ValueRef _jumpOffset;
        /// <summary>
        /// Area shape laid out from the totem's current node and facing; its nodes are the spawn
        /// candidates before the free-node filter.
        /// </summary>
        [SerializeField][Attributes.Drawers.SubassetDrawer] private AoEPatron _spawnAoe;
        /// <summary>
        /// Inclusive range for the number of spawns; the default of 3 to 3 always asks for exactly
        /// three.
        /// </summary>
        [SerializeField] private IntRangeValueRef _spawnCount = new (new IntRange()
        {
            min = 3,
            max = 3
        });
        /// <summary>
        /// Frames waited after each spawn and between reveal starts.
        /// </summary>
        [SerializeField] private IntValueRef _spawnEachDelayTick = new (4);
        [SerializeField] private List<SWeightEnemy> _spawnEnemies;
        /// <summary>
        /// Animation name handed to the reveal call for each spawned enemy.
        /// </summary>
        [SerializeField] private string _spawnAnimation = "Idle";
        [SerializeField] private MayaTotemAttackContext _attackContext;
        
        private Func<SWeightEnemy, int> _getEnemyWeightCallback;
        /// <summary>
        /// Caches the method-group delegate on first use, so weighted picks do not allocate a new
        /// delegate each time.
        /// </summary>
        private Func<SWeightEnemy, int> GetEnemyWeightCallback => _getEnemyWeightCallback ?? (_getEnemyWeightCallback = GetEnemyWeight);

        /// <summary>
        /// Always succeeds; the routine is only created here and runs when the caller iterates it.
        /// </summary>
        internal override bool TryGetRoutine(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, out IEnumerator routine)
        {
            routine = Run(tacticMap, controller, boss);
            return true;
        }
        
        /// <summary>
        /// Clears the history first so restoring twice cannot duplicate entries, then resolves each
        /// saved node against the current map in saved order.
        /// </summary>
        internal override IEnumerator Restore(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
        {
            var history = boss.JumpHistory;
            history.Clear();
            foreach (NullableNode nullableNode in bossData.mayaTotem.jumpHistory)
            {
                history.Add(nullableNode.GetNode(tacticMap));
            }
            yield break;
        }
        /// <summary>
        /// Copies the section out, sets the history, and writes it back; the change travels in the
        /// returned BossData.
        /// </summary>
        internal override BossData Save(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
        {
            var mayaTotemData = bossData.mayaTotem;
            mayaTotemData.jumpHistory = boss.GetSavableJumpHistory();
            bossData.mayaTotem = mayaTotemData;
            return bossData;
        }
        
        /// <summary>
        /// Restores the mid-jump state that JumpTotem leaves: off the grid, hidden, and holding
        /// only the pending landing node.
        /// </summary>
        internal override IEnumerator RestoreCurrentState(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
        {
            boss.JumpNode = bossData.mayaTotem.jumpNode.GetNode(tacticMap);
            boss.SetNode(null);
            boss.Hide();
            yield break;
        }
        internal override BossData SaveCurrentState(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
        {
            bossData.mayaTotem.jumpNode = new NullableNode(boss.JumpNode);
            return bossData;
        }

        /// <summary>
        /// Order matters: SpawnEnemies reads boss.CurrentNode before JumpTotem detaches the totem.
        /// The pooled list and wrapper are released when the routine ends or is disposed.
        /// </summary>
        private IEnumerator Run(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss)
        {
            using (PoolableList.Pool(out List<Node> spawnNodes))
            using (var jumpNode = PoolableWrapper<Node>.Pool())
            {
                yield return controller.FocusBoss(boss);
                
                yield return SpawnEnemies(tacticMap, boss, spawnNodes);
                yield return JumpTotem(tacticMap, boss, jumpNode);
                yield return RevealEnemies(tacticMap, boss, spawnNodes);

                yield return PreviewDelayedAttacks(tacticMap, controller, boss, jumpNode.value);
            }
        }
        /// <summary>
        /// Adds the current node to the history before choosing, so the totem does not pick its own
        /// node unless only one jump node exists. That single-node branch ignores exclusions.
        /// </summary>
        private IEnumerator JumpTotem(TacticMapGraph tacticMap, MayaTotemInstance boss, PoolableWrapper<Node> jumpNode)
        {
            Node currentNode = boss.CurrentNode;
            var history = boss.JumpHistory;
            history.Add(currentNode);
            // Seeds a pooled set with the history for fast exclusion lookups.
            using (PoolableHashSet.Pool(history, out HashSet<Node> excludeNodes))
            {
                if (TryGetValidJumpDestination(tacticMap, excludeNodes, out jumpNode.value) == false)
                {
                    Debug.Log($"{name} Can't Jump due to a lack of available jump nodes.\nExcludes : " +
                              $"{string.Join(";", excludeNodes)}\n" +
                              $"Will retry with fresh history.",
                        this);
                    
                    // Retry with a history holding only the current node. If that also finds
                    // nothing, the routine stops before moving or hiding the totem, and
                    // boss.JumpNode is left unchanged.
                    history.Clear();
                    history.Add(currentNode);
                    excludeNodes.Clear();
                    excludeNodes.Add(currentNode);
                    if (TryGetValidJumpDestination(tacticMap, excludeNodes, out jumpNode.value) == false)
                    {
                        Debug.LogError($"{name} Can't Jump due to a lack of available jump nodes. Even with fresh History.\nExcludes : " +
                                       $"{string.Join(";", history)}\n",
                            this);
                        yield break;
                    }
                }
            }
            
            
            boss.JumpNode = jumpNode.value;
            // Only a visual lift. For example, an offset of (0, 10, 0) raises it 10 units over
            // _jumpDuration. The real landing is the stored JumpNode, and after the lift the totem
            // is detached and hidden.
            var destination = boss.transform.position + (Vector3)_jumpOffset; 
            yield return boss.transform.LerpPosition(_jumpDuration, destination);
        
            boss.SetNode(null);
            boss.Hide();
        }
        /// <summary>
        /// Appends one node per special spawn point of _jumpData, walking the points backwards; the
        /// list is not cleared first.
        /// </summary>
        private void FillAllJumpNodes(TacticMapGraph tacticMap, List<Node> nodes)
        {
            using(PoolableList.Pool(out List<SpecialSpawn> specialSpawns))
            {
                tacticMap.FillSpecialSpawnPoints(_jumpData, specialSpawns);
                for (var i = specialSpawns.Count - 1; i >= 0; i--)
                {
                    var jumpNode = tacticMap.GetNode(specialSpawns[i].position, true);
                    nodes.Add(jumpNode);
                }
            }
        }
        /// <summary>
        /// With jump nodes A, B and C and excludes {A, B}, only C is left and is popped. With
        /// excludes {A, B, C}, nothing is left and false triggers the retry in JumpTotem.
        /// </summary>
        bool TryGetValidJumpDestination(TacticMapGraph tacticMap, HashSet<Node> excludeNodes, out Node jumpDestination)
        {
            using (PoolableList.Pool(out List<Node> availableJumpNodes))
            {
                FillAllJumpNodes(tacticMap, availableJumpNodes);
                
                if (availableJumpNodes.Count == 1)
                {
                    jumpDestination = availableJumpNodes.SafeGet(0);
                    // Succeeds only if the single candidate is non-null.
                    return jumpDestination != null;
                }
                
                for (var i = availableJumpNodes.Count - 1; i >= 0; i--)
                {
                    if (excludeNodes.Contains(availableJumpNodes[i]))
                    {
                        availableJumpNodes.RemoveAt(i);
                    }
                }
            
                if (availableJumpNodes.TryRandomPop(out jumpDestination) == false)
                {
                    //No validNodes for Jump
                    return false;
                }
                
                return jumpDestination != null;
            }
        }
        
        /// <summary>
        /// Candidates are the free nodes in the AoE around the totem. Each spawn pops a random
        /// node, so no two spawns share one. It stops early when nodes run out or no enemy can be
        /// picked. For example, three requested spawns with two free nodes gives two spawns and a
        /// warning at 3/3.
        /// </summary>
        private IEnumerator SpawnEnemies(TacticMapGraph tacticMap, MayaTotemInstance boss, List<Node> spawnNodes)
        {
            var currentNode = boss.CurrentNode;
            using (PoolableList.Pool(out List<Node> validNodes))
            {
                FillValidNodeForSpawn(tacticMap, boss, currentNode, validNodes);
                var count = _spawnCount.SafeGetOrDefault().Random();
                for (int i = 0; i < count; i++)
                {
                    if (validNodes.TryRandomPop(out var node) == false)
                    {
                        Debug.LogWarning($"{name} Can't spawn {i + 1}/{count} du to lack of available nodes.", this);
                        break;
                    }
                    if (_spawnEnemies.TryRandom(GetEnemyWeightCallback, out var enemy, out _) == false)
                    {
                        Debug.LogWarning($"{name} Can't spawn {i + 1}/{count} du to lack of enemy wieght.", this);
                        break;
                    }
                    // Recorded before spawning so RevealEnemies can later find the enemy on this
                    // node.
                    spawnNodes.Add(node);
                    // Each enemy faces along the direction from the totem's node to its own node.
                    var direction = currentNode.DirectionToNotAligned(node);
                    yield return SpawnEnemy(tacticMap, enemy.Sheet, node, direction);
                    // The wait also follows the last spawn.
                    yield return Tick.WaitForFrames(_spawnEachDelayTick);
                }
            }
        }
        private IEnumerator RevealEnemies(TacticMapGraph tacticMap, MayaTotemInstance boss, List<Node> spawnNodes)
        {
            using (PoolableList.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                foreach (var node in spawnNodes)
                {
                    // Nodes with no character found are skipped without a delay.
                    if (tacticMap.TryFindCharacterOnNode(node, out var enemy))
                    {
                        // Reveals run as started coroutines in parallel, staggered by the frame
                        // delay rather than awaited one by one; all are awaited at the end.
                        routines.StartAndAddRoutine(RevealEnemy(enemy, _spawnAnimation));
                        yield return Tick.WaitForFrames(_spawnEachDelayTick.SafeGetOrDefault());
                    }
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }
        private IEnumerator SpawnEnemy(TacticMapGraph tacticMap, EnemySheet sheet, Node node, EDirection direction)
        {
            return _tacticMapFactory.SpawnEnemy(tacticMap, sheet, node, direction, true);
        }
        private IEnumerator RevealEnemy(CharacterInstance enemy, string anim)
        {
            return _tacticMapFactory.RevealEnemyWithAnim(enemy, anim);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries not yet checked.
        /// </summary>
        private void FillValidNodeForSpawn(TacticMapGraph tacticMap, MayaTotemInstance boss, Node origin, List<Node> spawnNodes)
        {
            tacticMap.FillAoeNodes(_spawnAoe, origin, boss.CurrentDirection, spawnNodes);
            for (var i = spawnNodes.Count - 1; i >= 0; i--)
            {
                if (IsNodeValidForSpawn(tacticMap, spawnNodes[i]) == false)
                {
                    spawnNodes.RemoveAt(i);
                }
            }
        }
        private bool IsNodeValidForSpawn(TacticMapGraph tacticMap, Node node)
        {
            return tacticMap.IsNodeFree(node);
        }
        
        private int GetEnemyWeight(SWeightEnemy weightEnemy)
        {
            return weightEnemy.Weight;
        }
        
        /// <summary>
        /// Drops any delayed hits already set for both weapons, so previews do not stack across
        /// turns. Then it schedules crush and flame in that order at the landing node.
        /// </summary>
        private IEnumerator PreviewDelayedAttacks(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, Node jumpNode)
        {
            _attackContext.ClearDelayedHit(boss, _attackContext.CrushWeapon);
            _attackContext.ClearDelayedHit(boss, _attackContext.FlameWeapon);
            
            using (var crushDH = PoolableWrapper<DelayedHit>.Pool())
            {
                using (var flameDH = PoolableWrapper<DelayedHit>.Pool())
                {
                    yield return _attackContext.DelayedAttack(tacticMap, controller, boss, _attackContext.CrushWeapon, jumpNode, crushDH);
                    yield return _attackContext.DelayedAttack(tacticMap, controller, boss, _attackContext.FlameWeapon, jumpNode, flameDH);
                }
            }
        }

        /// <summary>
        /// Inspector entry for the weighted enemy pick; Weight is the entry's relative share passed
        /// to TryRandom.
        /// </summary>
        [Serializable]
        private struct SWeightEnemy
        {
            [SerializeField]
            public int Weight;
            [SerializeField]
            public EnemySheet Sheet;
        }
    }
}
