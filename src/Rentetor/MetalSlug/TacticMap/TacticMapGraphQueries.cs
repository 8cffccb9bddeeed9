using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What the bosses ask the map: neighbours, reinforcement nodes and the special spawn points
    /// with their ids.
    /// </summary>
    public static class TacticMapGraphQueries
    {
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

        /// <summary>
        /// The special spawn points of that kind by node, with their ids and the ids they lead to;
        /// those of the revealed rooms only when revealedOnly.
        /// </summary>
        public static PoolableDictionary<Node, SpecialSpawn> PoolSpecialSpawnDatas(this TacticMapGraph graph, SpecialSpawnData type,
            bool revealedOnly, out Dictionary<Node, SpecialSpawn> spawns)
        {
            var poolable = PoolableDictionary<Node, SpecialSpawn>.Pool(out spawns);
            foreach (var room in revealedOnly ? graph.RevealedRoomsContext.RevealedRooms : graph.Rooms)
            {
                foreach (var spawn in room.SpecialSpawns)
                {
                    var cell = room.Origin + spawn.position;
                    var node = graph.GetNode(new Vector3Int(cell.x, cell.y, 0), true);
                    if (spawn.type == type && node != null)
                    {
                        spawns[node] = new SpecialSpawn { position = node.Coordinates, id = spawn.id, nextIds = spawn.nextIds, direction = spawn.direction };
                    }
                }
            }
            return poolable;
        }
    }
}
