using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The nodes of a path, from the start node to the target.
    /// </summary>
    public class NodePath
    {
        public List<Node> Nodes { get; } = new();
        public Node Target => Nodes.Count > 0 ? Nodes[Nodes.Count - 1] : null;
    }

    /// <summary>
    /// A move along a path: who moves, on which map, and the straight lines it is made of.
    /// </summary>
    public class PathContext : IDisposable
    {
        public readonly NodePath path = new();
        private readonly List<(int from, int to, EDirection direction)> _lines = new();

        public CharacterInstance Owner { get; private set; }
        public TacticMapGraph Graph { get; private set; }

        /// <summary>
        /// Steps from the start node to the target.
        /// </summary>
        public int Distance => Mathf.Max(0, path.Nodes.Count - 1);
        public Node Target => path.Target;

        public void SetOwner(CharacterInstance owner) => Owner = owner;

        public void SetGraph(TacticMapGraph graph) => Graph = graph;

        /// <summary>
        /// Marks the nodes from one index to another as one straight line in the direction.
        /// </summary>
        public void AddLine(int from, int to, EDirection direction) => _lines.Add((from, to, direction));

        public void SetIgnoreAnimations()
        {
        }

        public void Dispose()
        {
            path.Nodes.Clear();
            _lines.Clear();
            Owner = null;
            Graph = null;
            StaticPooler<PathContext>.Release(this);
        }
    }
}
