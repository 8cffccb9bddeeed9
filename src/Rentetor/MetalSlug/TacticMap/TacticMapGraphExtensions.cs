using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Map queries the bosses use: neighbours, areas, spawn points and the map's view.
    /// </summary>
    public static class TacticMapGraphExtensions
    {
        /// <summary>
        /// The revealed node next to the node in the direction, or null past the edge.
        /// </summary>
        public static Node Neighbour(this TacticMapGraph graph, Node node, EDirection direction)
            => graph.DistantNeighbour(node, direction, 1);

        /// <summary>
        /// The last revealed node reached by walking from the node in the direction; false when the
        /// first step already leaves the map.
        /// </summary>
        public static bool GetFarthestAlignedNode(this TacticMapGraph graph, Node node, EDirection direction, out Node farthest)
        {
            farthest = null;
            for (var next = graph.Neighbour(node, direction); next != null; next = graph.Neighbour(next, direction))
            {
                farthest = next;
            }
            return farthest != null;
        }

        /// <summary>
        /// Every node of the revealed rooms.
        /// </summary>
        public static PoolableList<Node> PoolAllNodes(this TacticMapGraph graph, out List<Node> nodes)
        {
            nodes = null;
            return graph.RevealedRoomsContext.RevealedRooms.PoolNodes(ref nodes);
        }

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
                    nodes.AddNotNullNoDuplicate(graph.GetNode(spawn.position));
                }
            }
            return poolable;
        }

        /// <summary>
        /// The player spawn nodes of the revealed rooms.
        /// </summary>
        public static PoolableList<Node> PoolPlayerSpawns(this TacticMapGraph graph, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
            {
                foreach (var cell in room.PlayerSpawns)
                {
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

        /// <summary>
        /// Takes every highlight and warning off the tiles; the console shows none.
        /// </summary>
        public static void ClearAllView(this TacticMapGraph graph)
        {
        }

        /// <summary>
        /// Takes the highlights off the tiles and redraws the warnings; the console shows none.
        /// </summary>
        public static void ClearView(this TacticMapGraph graph) => graph.RedrawView();
    }
}
