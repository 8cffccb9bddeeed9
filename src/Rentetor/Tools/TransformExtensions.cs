namespace Rentetor.Tools
{
    /// <summary>
    /// Extensions on transforms.
    /// </summary>
    public static class TransformExtensions
    {
    }
}
