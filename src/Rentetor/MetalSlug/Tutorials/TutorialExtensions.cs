namespace Rentetor.MetalSlug.Tutorials
{
    /// <summary>
    /// Helpers for tutorials.
    /// </summary>
    public static class TutorialExtensions
    {
    }
}
