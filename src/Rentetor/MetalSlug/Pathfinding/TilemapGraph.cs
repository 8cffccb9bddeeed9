using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// Every node of the map, found by cell.
    /// </summary>
    public class TilemapGraph
    {
        private readonly Dictionary<Vector2Int, Node> _nodes = new();

        public IEnumerable<Node> Nodes => _nodes.Values;

        public void Add(Node node) => _nodes[node.Cell] = node;

        public void Remove(Node node) => _nodes.Remove(node.Cell);

        public Node GetNode(Vector2Int cell) => _nodes.TryGetValue(cell, out var node) ? node : null;
    }
}
