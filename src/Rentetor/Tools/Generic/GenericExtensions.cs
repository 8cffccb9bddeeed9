namespace Rentetor.Tools.Generic
{
    /// <summary>
    /// Generic helpers.
    /// </summary>
    public static class GenericExtensions
    {
    }
}
