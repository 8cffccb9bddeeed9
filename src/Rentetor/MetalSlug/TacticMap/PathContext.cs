using System;
using System.Collections;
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

    /// <summary>
    /// Runs the path post-processors, in list order, once a move has ended.
    /// </summary>
    [CreateAssetMenu(fileName = "PathPostProcess", menuName = "MetalSlug/Path/PathPostProcess")]
    public class PathPostProcess : ScriptableObject
    {
        [SerializeField] private List<PathPostProcessor> _processors = new();

        public IEnumerator PostProcess(PathContext path)
        {
            foreach (var processor in _processors)
            {
                if (processor.TryPostProcess(path, out var routine))
                {
                    yield return routine;
                }
            }
        }
    }

    /// <summary>
    /// A rule that acts after a move; answers false when it has nothing to do.
    /// </summary>
    public abstract class PathPostProcessor : ScriptableObject
    {
        internal bool TryPostProcess(PathContext path, out IEnumerator postProcess) => PostProcess(path, out postProcess);

        protected abstract bool PostProcess(PathContext path, out IEnumerator postProcess);
    }
}
