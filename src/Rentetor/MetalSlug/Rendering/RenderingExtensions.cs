namespace Rentetor.MetalSlug.Rendering
{
    /// <summary>
    /// Helpers for renderers and sorting.
    /// </summary>
    public static class RenderingExtensions
    {
    }
}
