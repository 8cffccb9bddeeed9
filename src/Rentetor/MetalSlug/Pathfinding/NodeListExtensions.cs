using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// Shapes and lookups over lists of nodes.
    /// </summary>
    public static class NodeListExtensions
    {
        /// <summary>
        /// The cells the nodes span; when inclusive, max is the last cell held (loops run to it),
        /// otherwise one past it.
        /// </summary>
        public static BoundsInt GetBounds(this List<Node> nodes, bool inclusive)
        {
            var bounds = default(BoundsInt);
            nodes.GetBounds(ref bounds);
            if (inclusive && nodes.Count > 0)
            {
                bounds.max -= Vector3Int.one;
            }
            return bounds;
        }

        /// <summary>
        /// The nodes of the set on the same cell as the node, whatever their heights.
        /// </summary>
        public static PoolableList<Node> PoolNodesAtPosition(this HashSet<Node> nodes, Node position, out List<Node> matches)
        {
            var poolable = PoolableList<Node>.Pool(out matches);
            foreach (var node in nodes)
            {
                if (position != null && node.Check2DCoordinates(position.Coordinates))
                {
                    matches.Add(node);
                }
            }
            return poolable;
        }

        /// <summary>
        /// The nodes whose coordinate on the axis equals the coordinates' one.
        /// </summary>
        public static PoolableList<Node> PoolNodesAt(this List<Node> nodes, SnapAxis axis, Vector3Int coordinates, out List<Node> matches)
        {
            var poolable = PoolableList<Node>.Pool(out matches);
            foreach (var node in nodes)
            {
                var c = node.Coordinates;
                bool match = axis switch
                {
                    SnapAxis.X => c.x == coordinates.x,
                    SnapAxis.Y => c.y == coordinates.y,
                    _ => c.z == coordinates.z,
                };
                if (match)
                {
                    matches.Add(node);
                }
            }
            return poolable;
        }

        /// <summary>
        /// Splits the nodes into zones of nodes joined side by side; the caller frees each zone
        /// and disposes the handle.
        /// </summary>
        public static PoolableList<PoolableList<Node>> PoolZones(this List<Node> nodes, out List<PoolableList<Node>> zones)
        {
            var poolable = PoolableList<PoolableList<Node>>.Pool(out zones);
            using (nodes.Pool(out var left))
            {
                while (left.Count > 0)
                {
                    var zone = PoolableList<Node>.Pool(out var list);
                    var open = new Queue<Node>();
                    open.Enqueue(left[0]);
                    left.RemoveAt(0);
                    while (open.Count > 0)
                    {
                        var node = open.Dequeue();
                        list.Add(node);
                        for (int i = left.Count - 1; i >= 0; i--)
                        {
                            if (left[i].Distance(node) == 1)
                            {
                                open.Enqueue(left[i]);
                                left.RemoveAt(i);
                            }
                        }
                    }
                    zones.Add(zone);
                }
            }
            return poolable;
        }

        /// <summary>
        /// The nodes of the attacks' areas, each once, into the given list variable.
        /// </summary>
        public static PoolableList<Node> PoolAoeNodes(this List<AttackContext> attacks, ref List<Node> nodes) => attacks.PoolAoeNodes(out nodes);
    }

    /// <summary>
    /// The ref form of PoolZones, for callers that declare the zone list first.
    /// </summary>
    public static class NodeZoneExtensions
    {
        public static PoolableList<PoolableList<Node>> PoolZones(this List<Node> nodes, ref List<PoolableList<Node>> zones)
            => NodeListExtensions.PoolZones(nodes, out zones);
    }
}
