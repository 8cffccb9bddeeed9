namespace Rentetor.Extensions
{
    /// <summary>
    /// Extensions on engine types.
    /// </summary>
    public static class UnityExtensions
    {
    }
}
