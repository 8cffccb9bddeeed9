namespace Rentetor.MetalSlug.TacticMap.FillingNodesAlgorithms
{
    /// <summary>
    /// The map's node-filling algorithms; the bosses import the namespace and call none of them.
    /// </summary>
    public static class FillingNodesAlgorithm
    {
    }
}
