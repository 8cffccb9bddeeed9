using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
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

        public static bool TryGetBoss(this TacticMapGraph graph, BossSheet sheet, out BossInstance boss)
            => graph.TryGetBoss(out boss) && boss.Sheet == sheet;

        /// <summary>
        /// The room of the map with that id.
        /// </summary>
        public static bool TryGetRoom(this TacticMapGraph graph, string id, ref TacticMapRoom room)
        {
            var found = graph.Rooms.Find(r => r.Id == id);
            if (found.IsNull())
            {
                return false;
            }
            room = found;
            return true;
        }

        /// <summary>
        /// Units of either party standing on the room, dead bodies included.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsInRoom(this TacticMapGraph graph, TacticMapRoom room, out List<CharacterInstance> units)
            => graph.PoolUnitsOnNodes(room.Nodes, out units);

        /// <summary>
        /// Forgets the path costs cached around the boss once it leaves or takes nodes; paths here
        /// are given by the scene, so there is nothing cached.
        /// </summary>
        public static void ClearPathModifiers(this TacticMapGraph graph)
        {
        }

        /// <summary>
        /// Stops the map from redrawing until the scope is disposed; the console map has no view to
        /// hold.
        /// </summary>
        public static IDisposable BlockViewScope(this TacticMapGraph graph) => new SDisposableDummy();

        /// <summary>
        /// Adds the revealed nodes the predicate accepts.
        /// </summary>
        public static void FillNodesPredicate(this TacticMapGraph graph, Func<Node, bool> predicate, List<Node> nodes)
        {
            using (graph.PoolAllNodes(out var all))
            {
                nodes.AddRange(all.FindAll(node => predicate(node)));
            }
        }

        /// <summary>
        /// Adds every revealed node.
        /// </summary>
        public static void FillAllNodes(this TacticMapGraph graph, List<Node> nodes)
        {
            using (graph.PoolAllNodes(out var all))
            {
                nodes.AddRange(all);
            }
        }

        /// <summary>
        /// The free revealed nodes raised above the ground.
        /// </summary>
        public static void FillAvailableElevatedNodes(this TacticMapGraph graph, List<Node> nodes)
        {
            List<Node> available = null;
            using (graph.PoolAllNodesAvailable(ref available))
            {
                nodes.AddRange(available.FindAll(node => node.Elevation() > 0));
            }
        }

        /// <summary>
        /// The node on the coordinates, height included, among the nodes stacked on that cell.
        /// </summary>
        public static Node GetNodeByCoordinates(this TacticMapGraph graph, Vector3Int coordinates)
        {
            foreach (var node in graph.TilemapGraph.GetStack(new Vector2Int(coordinates.x, coordinates.y)))
            {
                if (node.Coordinates == coordinates)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Kills the living unit on the node, if any.
        /// </summary>
        public static bool TryKillEntityOnNode(this TacticMapGraph graph, Node node)
        {
            if (graph.TryFindCharacterOnNode(node, out var unit) && unit.Alive)
            {
                unit.KillImmediate(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the units of either party standing on the room, dead bodies included.
        /// </summary>
        public static void FillEntitiesInRoom(this TacticMapGraph graph, TacticMapRoom room, List<IEntity> entities)
        {
            using (graph.PoolUnitsInRoom(room, out var units))
            {
                foreach (var unit in units)
                {
                    entities.AddNotNullNoDuplicate(unit);
                }
            }
        }
    }
}
