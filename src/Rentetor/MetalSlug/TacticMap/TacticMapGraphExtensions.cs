using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Map queries the bosses use: neighbours, areas and spawn points; extensions on the map's
    /// nodes and the attacks on it.
    /// </summary>
    public static class TacticMapGraphExtensions
    {
        /// <summary>
        /// The revealed node next to the node in the direction, or null past the edge.
        /// </summary>
        public static Node Neighbour(this TacticMapGraph graph, Node node, EDirection direction)
            => graph.DistantNeighbour(node, direction, 1);

        /// <summary>
        /// The revealed nodes the patron covers from the pivot, turned to the direction.
        /// </summary>
        public static PoolableList<Node> PoolAoeNodes(this TacticMapGraph graph, AoEPatron patron, Node pivot, EDirection direction,
            out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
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
        /// The average position of the nodes.
        /// </summary>
        public static Vector3 Barycentre(this List<Node> nodes)
        {
            Vector3 sum = Vector3.zero;
            foreach (var node in nodes)
            {
                sum += node.Position;
            }
            return nodes.Count > 0 ? sum * (1f / nodes.Count) : sum;
        }

        /// <summary>
        /// The nodes of the list on the line through the position along the axis.
        /// </summary>
        public static PoolableList<Node> PoolNodesAt(this List<Node> nodes, SnapAxis axis, Vector3Int position, out List<Node> result)
        {
            var poolable = PoolableList<Node>.Pool(out result);
            foreach (var node in nodes)
            {
                if (axis == SnapAxis.X ? node.Cell.x == position.x : node.Cell.y == position.y)
                {
                    result.Add(node);
                }
            }
            return poolable;
        }

        public static PoolableList<CharacterInstance> PoolUnitsOnNodes(this TacticMapGraph graph, List<Node> nodes, out List<CharacterInstance> units)
        {
            units = null;
            return graph.PoolUnitsOnNodes(nodes, ref units);
        }

        /// <summary>
        /// The nodes of the attacks' areas, each once.
        /// </summary>
        public static PoolableList<Node> PoolAoeNodes(this List<AttackContext> attacks, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var attack in attacks)
            {
                foreach (var node in attack.AoeContext.Nodes)
                {
                    nodes.AddNotNullNoDuplicate(node);
                }
            }
            return poolable;
        }

        /// <summary>
        /// The revealed nodes that are not in the list.
        /// </summary>
        public static IDisposable Except(this TacticMapGraph graph, List<Node> excluded, ref List<Node> nodes)
        {
            var poolable = graph.PoolAllNodes(out nodes);
            nodes.RemoveRange(excluded);
            return poolable;
        }

        /// <summary>
        /// The nodes of the source that are free (see PoolAllNodesAvailable).
        /// </summary>
        public static IDisposable PoolAvailableNodesFromSource(this TacticMapGraph graph, List<Node> source, ref List<Node> nodes)
        {
            var poolable = graph.PoolAllNodesAvailable(ref nodes);
            nodes.RemoveAll(node => !source.Contains(node));
            return poolable;
        }

        /// <summary>
        /// The special spawn points of the revealed rooms, room by room in reveal order.
        /// </summary>
        public static PoolableList<Node> PoolSpecialSpawnPoints(this TacticMapGraph graph, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
            {
                foreach (var spawn in room.SpecialSpawns)
                {
                    var cell = room.Origin + spawn.position;
                    nodes.AddNotNullNoDuplicate(graph.GetNode(new Vector3Int(cell.x, cell.y, 0)));
                }
            }
            return poolable;
        }

        /// <summary>
        /// The node the players head for: the first exit of the revealed rooms, or null.
        /// </summary>
        public static Node GetFocusNode(this TacticMapGraph graph)
        {
            using (PoolableList<Node>.Pool(out var exits))
            {
                graph.FillExits(exits);
                return exits.SafeGet(0);
            }
        }

        /// <summary>
        /// The spawn node a revealed room gives the map's boss.
        /// </summary>
        public static bool TryGetBossSpawnNode(this TacticMapGraph graph, out Node node)
        {
            node = null;
            if (!graph.TryGetBoss(out var boss))
            {
                return false;
            }
            foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
            {
                if (room.TryGetBossSpawnPoints(boss.Sheet, out var spawn, out _))
                {
                    node = graph.GetNode(spawn.position);
                    return node != null;
                }
            }
            return false;
        }
    }
}
