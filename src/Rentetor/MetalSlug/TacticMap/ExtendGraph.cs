using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The nodes of the map that only extend a room's edge.
    /// </summary>
    public class ExtendGraph
    {
        private readonly TacticMapGraph _graph;

        public ExtendGraph(TacticMapGraph graph) => _graph = graph;

        /// <summary>
        /// Takes the extension nodes out of the fight.
        /// </summary>
        public void ClearAndDeactivateNodes()
        {
            using (_graph.PoolAllNodes(out var nodes))
            {
                foreach (var node in nodes)
                {
                    if (node.Extended)
                    {
                        node.Deactivate(false);
                    }
                }
            }
        }
    }
}
