namespace Rentetor.MetalSlug.Serialization
{
    /// <summary>
    /// Helpers for saved data.
    /// </summary>
    public static class SerializationExtensions
    {
    }
}
