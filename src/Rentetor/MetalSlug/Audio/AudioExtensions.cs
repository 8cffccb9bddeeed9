namespace Rentetor.MetalSlug.Audio
{
    /// <summary>
    /// Helpers for sounds.
    /// </summary>
    public static class AudioExtensions
    {
    }
}
