namespace Rentetor.CollectionsExtension
{
    /// <summary>
    /// Extensions on collections.
    /// </summary>
    public static class CollectionExtensions
    {
    }
}
