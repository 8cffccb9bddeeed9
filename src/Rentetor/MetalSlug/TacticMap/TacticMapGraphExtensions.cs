using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Extensions on the map's nodes and the attacks on it.
    /// </summary>
    public static class TacticMapGraphExtensions
    {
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
    }
}
