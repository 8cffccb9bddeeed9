/*
 * Holds the data types for the debris-deluge attack: serializable zone and spawn-rule settings,
 * per-run lookup tables keyed by node, and a two-level spawn tally. SpawnReport groups tallies by
 * DebrisZone and forwards each spawn to that zone's SpawnZoneReport. Log prints each zone's text
 * from SpawnZoneReport.ToString. The Clear methods empty the tables and reports so the same
 * dictionaries can be reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.Helpers.ScriptableObjects;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    [Serializable]
    internal class DebrisZone
    {
        public string name;
        public int hits;
        public List<AnDelugeOfDebris.SpawnRule> spawnRules;
        public AoEPatron damageAoe;
        public AoEPatron zone;
        public AoEPatron pivots;
    }

    internal class ZoneHitsExecutionContext
    {
        public Dictionary<Node, AnDelugeOfDebris.SpawnRule> rulesPerNode = new(100);
        public Dictionary<Node, Node> spawnPointPerHit = new(100);

        public void Clear()
        {
            rulesPerNode.Clear();
            spawnPointPerHit.Clear();
        }
    }

    internal class SpawnReport 
    { 
        public void AddSpawn(DebrisZone zone, AnDelugeOfDebris.SpawnRule rule)
        {
            // A zone's tally is created on its first spawn, so zones that never spawned are
            // missing from the Log output.
            if(!reportsPerZone.TryGetValue(zone, out var report))
            {
                report = new SpawnZoneReport();
                reportsPerZone[zone] = report;
            }
            report.Add(rule);

        }

        public void Clear()
        {
            reportsPerZone.Clear();
        }

        public void Log()
        {
            Debug.Log($"<color=yellow>Aeshi Nero Deluge of Debris spawn report</color>");
            foreach (var kvp in reportsPerZone)
            {
                Debug.Log($"Spawn report for Zone <color=yellow>{kvp.Key.name}</color>: {kvp.Value}");
            }
        }

        public Dictionary<DebrisZone, SpawnZoneReport> reportsPerZone = new(10);
    }

    internal class SpawnZoneReport
    {
        public void Add(AnDelugeOfDebris.SpawnRule rule)
        {
            // A null rule records a hit that spawned nothing; it is counted separately and never
            // becomes a dictionary key.
            if(rule == null)
            {
                noSpawn++;
                return;
            }

            // Rules are keyed by reference, since SpawnRule overrides only ToString, so two rules
            // that share a name are counted separately.
            if (!reportsPerZone.TryGetValue(rule, out var count))
            {
                reportsPerZone[rule] = 1;
            }
            else
            {
                reportsPerZone[rule] = count + 1;
            }
        }

        public int noSpawn;
        public Dictionary<AnDelugeOfDebris.SpawnRule, int> reportsPerZone = new(10);

        public override string ToString()
        {
            // The pooled list is returned when the method exits, after ConcatToString has built
            // the string.
            using var _ = PoolableList<string>.Pool(out var values);

            // Total starts from the no-spawn count and adds every rule count: noSpawn 2 with rules
            // at 3 and 1 prints Total 6.
            int count = noSpawn;
            values.Add($"<color=red>No Spawn</color>: <color=yellow>{noSpawn}</color>");
            foreach (var kvp in reportsPerZone)
            {
                values.Add($"<color=red>{kvp.Key.name}</color>: <color=yellow>{kvp.Value}</color>");
                count += kvp.Value;
            }

            values.Add($"<color=red>Total</color>: <color=yellow>{count}</color>");

            return values.ConcatToString(", ");
        }
    }

    [Serializable]
    internal class AnDelugeOfDebris
    {
        [Serializable]
        private class DebrisRoomConfig
        {
            /// <summary>
            /// A serialized room defaults to 36 hits and a 3 by 3 band unless these are changed in
            /// the inspector.
            /// </summary>
            public int hitsCount = 36;
            public Vector2Int bandSize = new Vector2Int(3, 3);
        }


        [Serializable]
        internal class SpawnRule
        {
            [Serializable]
            public class Tile
            {
                public MsTile msTile;
                public Sprite sprite;
            }

            public string name;
            public List<EnemySheet> enemies;
            public List<Tile> tiles;
            public Color color;
            public int min;
            /// <summary>
            /// New rules default to a 0 to 10 range.
            /// </summary>
            public int max = 10;
            public override string ToString() => name;
        }

        [Serializable]
        private class SpawnConfig
        {
            [SerializeField]
            private int debrisSpawnElevation;
            [SerializeField]
            private float fallingDuration;

            public IEnumerator SpawnInstance(Node node, GameObject instance)
            {
                // The instance starts debrisSpawnElevation units above the node's elevated
                // position and moves down to it over fallingDuration, so the coroutine ends when
                // the debris lands.
                instance.transform.position = node.ElevatedPosition + Vector3.up * debrisSpawnElevation;
                yield return instance.transform.LerpPosition(fallingDuration, node.ElevatedPosition);
            }
        }
    }
}
