namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// A prop that attacks can break; bosses avoid wasting hits on it.
    /// </summary>
    public class Destructible : PropModule
    {
        /// <summary>
        /// The nodes the prop stands on, set by the map.
        /// </summary>
        internal System.Collections.Generic.List<Pathfinding.Node> Nodes { get; } = new();

        public Tools.PoolableList<Pathfinding.Node> PoolNodes(out System.Collections.Generic.List<Pathfinding.Node> nodes)
            => Tools.ListExtensions.Pool(Nodes, out nodes);
    }
}
