namespace Rentetor.Tools
{
    /// <summary>
    /// Extensions on references.
    /// </summary>
    public static class ReferenceExtensions
    {
    }
}
