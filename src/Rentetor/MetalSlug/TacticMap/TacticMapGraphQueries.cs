using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What the bosses ask the map: free nodes, areas around a node, world offsets and the special
    /// spawn points of the revealed rooms.
    /// </summary>
    public static class TacticMapGraphQueries
    {
        /// <summary>
        /// A revealed walkable node with no unit, body, boss or prop on it.
        /// </summary>
        public static bool IsNodeFree(this TacticMapGraph graph, Node node)
        {
            if (node == null || !graph.IsRevealed(node) || !node.Walkable || node.Extended
                || graph.HasPropModule<PropModule>(node) || graph.TryFindCharacterOnNode(node, out _))
            {
                return false;
            }
            if (graph.TryGetBoss(out var boss))
            {
                using var bossNodes = boss.GetNodes(graph);
                return !bossNodes.Contains(node);
            }
            return true;
        }

        /// <summary>
        /// The revealed nodes of the pattern laid from the pivot towards the direction.
        /// </summary>
        public static PoolableList<Node> PoolAoeNodes(this TacticMapGraph graph, AoEPatron patron, Node pivot, EDirection direction, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            if (pivot == null)
            {
                return poolable;
            }
            using (PoolableList<Vector2Int>.Pool(out var cells))
            {
                patron.FillCells(pivot.Cell, direction, cells);
                foreach (var cell in cells)
                {
                    var node = graph.GetNode(new Vector3Int(cell.x, cell.y, 0));
                    if (node != null && !nodes.Contains(node))
                    {
                        nodes.Add(node);
                    }
                }
            }
            return poolable;
        }

        /// <summary>
        /// One grid step towards the direction, in world units.
        /// </summary>
        public static Vector3 GetWorldDirectionOffset(this TacticMapGraph graph, EDirection direction)
        {
            var offset = direction.ToOffset();
            return new Vector3(offset.x, offset.y, 0);
        }

        /// <summary>
        /// The revealed walkable nodes of the map.
        /// </summary>
        public static PoolableList<Node> PoolAllNodes(this TacticMapGraph graph, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
            {
                nodes.AddRange(room.Nodes.FindAll(node => node.Walkable && !node.Extended));
            }
            return poolable;
        }

        /// <summary>
        /// The revealed nodes one step from the node.
        /// </summary>
        public static PoolableList<Node> PoolNeighbours(this TacticMapGraph graph, Node node, out List<Node> neighbours)
        {
            var poolable = PoolableList<Node>.Pool(out neighbours);
            foreach (var direction in TilemapGraphComputer.AllDirections)
            {
                neighbours.AddNotNullNoDuplicate(graph.DistantNeighbour(node, direction, 1));
            }
            return poolable;
        }

        /// <summary>
        /// The revealed nodes one step from any of the nodes, the nodes themselves left out.
        /// </summary>
        public static PoolableList<Node> PoolNeighbours(this TacticMapGraph graph, List<Node> nodes, out List<Node> neighbours)
        {
            var poolable = PoolableList<Node>.Pool(out neighbours);
            foreach (var node in nodes)
            {
                using (graph.PoolNeighbours(node, out var around))
                {
                    foreach (var neighbour in around)
                    {
                        if (!nodes.Contains(neighbour))
                        {
                            neighbours.AddNotNullNoDuplicate(neighbour);
                        }
                    }
                }
            }
            return poolable;
        }

        /// <summary>
        /// The prop modules of that kind on the revealed nodes.
        /// </summary>
        public static PoolableList<T> PoolPropModules<T>(this TacticMapGraph graph, out List<T> modules) where T : PropModule
        {
            var poolable = PoolableList<T>.Pool(out modules);
            foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
            {
                foreach (var node in room.Nodes)
                {
                    if (graph.TryFindPropModule<T>(node, out var module))
                    {
                        modules.Add(module);
                    }
                }
            }
            return poolable;
        }

        /// <summary>
        /// The free nodes where reinforcements come in: the map's exits.
        /// </summary>
        public static PoolableList<Node> PoolAvailableReinforcementNodes(this TacticMapGraph graph, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            using (PoolableList<Node>.Pool(out var exits))
            {
                graph.FillExits(exits);
                nodes.AddRange(exits.FindAll(graph.IsNodeFree));
            }
            return poolable;
        }

        #region Special spawns

        /// <summary>
        /// The nodes of the special spawn points of that kind in the revealed rooms.
        /// </summary>
        public static PoolableList<Node> PoolSpecialSpawnPoints(this TacticMapGraph graph, SpecialSpawnData data, bool includeOccupied, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            using (graph.PoolSpecialSpawnDatas(data, includeOccupied, out var spawns))
            {
                nodes.AddRange(spawns.Keys);
            }
            return poolable;
        }

        /// <summary>
        /// The special spawn points of that kind in the revealed rooms, by node; those a unit or a
        /// body stands on only when includeOccupied.
        /// </summary>
        public static PoolableDictionary<Node, SpecialSpawn> PoolSpecialSpawnDatas(this TacticMapGraph graph, SpecialSpawnData data,
            bool includeOccupied, out Dictionary<Node, SpecialSpawn> spawns)
        {
            var poolable = PoolableDictionary<Node, SpecialSpawn>.Pool(out spawns);
            foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
            {
                foreach (var spawn in room.SpecialSpawns)
                {
                    var node = graph.GetNode(spawn.position);
                    if (spawn.data == data && node != null && (includeOccupied || !graph.TryFindCharacterOnNode(node, out _)))
                    {
                        spawns[node] = spawn;
                    }
                }
            }
            return poolable;
        }

        /// <summary>
        /// The direction a unit faces on each special spawn point of that kind.
        /// </summary>
        public static PoolableDictionary<Node, EDirection> PoolSpecialSpawnPointDirections(this TacticMapGraph graph, SpecialSpawnData data,
            bool includeOccupied, out Dictionary<Node, EDirection> directions)
        {
            var poolable = PoolableDictionary<Node, EDirection>.Pool(out directions);
            using (graph.PoolSpecialSpawnDatas(data, includeOccupied, out var spawns))
            {
                foreach (var (node, spawn) in spawns)
                {
                    directions[node] = spawn.direction;
                }
            }
            return poolable;
        }

        #endregion
    }
}
