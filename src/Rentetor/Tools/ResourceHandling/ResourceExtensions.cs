namespace Rentetor.Tools.ResourceHandling
{
    /// <summary>
    /// Helpers to load and release resources.
    /// </summary>
    public static class ResourceExtensions
    {
    }
}
