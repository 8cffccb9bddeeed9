/*
 * Spawns a random number of drone enemies on free elevated graph nodes as a coroutine. SpawnDrones
 * picks nodes from the shared Context graph and plays a grenade animation when any were picked. It
 * then starts one Spawn routine per node and waits for all of them. Context must be set before
 * SpawnDrones runs.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
    internal class DnDronesSpawn : RentetorScriptableObject
    {
        [SerializeField] private Vector2Int _dronesCount = new Vector2Int(2, 3);
        [SerializeField] private EnemySheet _drone;
        [SerializeField] private AudioEvent _sfxGrenade;
        [SerializeField] private AudioEvent _sfxSpawnDrone;

        internal DnContext Context { get; set; }

        public IEnumerator SpawnDrones()
        {
            int dronesCount = RandomHelper.RandomRange(_dronesCount, true);
            // Pooled lists are returned when the using blocks end, which is after every drone
            // routine has finished.
            using (PoolableList<Node>.Pool(out List<Node> nodes))
            using (PoolableList<Node>.Pool(out List<Node> spawns))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                Context.Graph.FillAvailableElevatedNodes(nodes);
                nodes.FillRandoms(dronesCount, spawns);

                // The grenade animation is skipped when no node was picked, but the spawn sound
                // still plays.
                if (!spawns.IsNullOrEmpty())
                {
                    Context.audioPlayer.SafePlay(_sfxGrenade);
                    yield return Context.PlayAnim("grenade", null);
                }

                Context.audioPlayer.SafePlay(_sfxSpawnDrone);
                foreach (Node spawn in spawns)
                    CoroutineHelper.StartAndAddRoutine(Spawn(spawn), routines);
                // The spawns run side by side, and waiting here keeps SpawnDrones from finishing
                // before every drone is handled.
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }
        IEnumerator Spawn(Node node)
        {
            yield return Context.flow.FocusNode(node);

            yield return Context.tacticMapFactory.SpawnEnemy(Context.Graph, _drone, node, EDirection.South, false);
            if (Context.Graph.TryFindCharacterOnNode(node, out CharacterInstance drone))
                yield return Context.tacticMapFactory.RevealEnemyWithAnim(drone, "Idle", 0);
        }
    }
}
