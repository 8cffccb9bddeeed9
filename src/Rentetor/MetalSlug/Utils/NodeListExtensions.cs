using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.Utils
{
    /// <summary>
    /// Helpers on lists of nodes.
    /// </summary>
    public static class NodeListExtensions
    {
        /// <summary>
        /// The nodes of the attacks' areas, each once, into the given list variable.
        /// </summary>
        public static PoolableList<Node> PoolAoeNodes(this List<AttackContext> attacks, ref List<Node> nodes) => attacks.PoolAoeNodes(out nodes);
    }
}
