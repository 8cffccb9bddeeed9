using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// Every node of the map, found by cell. A room put over another stacks its nodes on the same
    /// cells: a cell gives its oldest node until that one leaves.
    /// </summary>
    public class TilemapGraph
    {
        private readonly Dictionary<Vector2Int, List<Node>> _nodes = new();

        public void Add(Node node)
        {
            if (!_nodes.TryGetValue(node.Cell, out var stack))
            {
                _nodes[node.Cell] = stack = new List<Node>();
            }
            stack.Add(node);
        }

        public void Remove(Node node)
        {
            if (_nodes.TryGetValue(node.Cell, out var stack) && stack.Remove(node) && stack.Count == 0)
            {
                _nodes.Remove(node.Cell);
            }
        }

        public Node GetNode(Vector2Int cell) => _nodes.TryGetValue(cell, out var stack) ? stack[0] : null;

        /// <summary>
        /// The nodes stacked on the cell, oldest first.
        /// </summary>
        public IReadOnlyList<Node> GetStack(Vector2Int cell) => _nodes.TryGetValue(cell, out var stack) ? stack : new List<Node>();
    }
}
