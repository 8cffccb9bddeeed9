namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Extensions on the entities of the map.
    /// </summary>
    public static class EntityExtensions
    {
    }
}
