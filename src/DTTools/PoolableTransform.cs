namespace DTTools
{
    /// <summary>
    /// The studio's tools; the boss views import the namespace and call none of them.
    /// </summary>
    public static class DTTools
    {
    }
}

namespace DTTools.Extensions
{
    /// <summary>
    /// The studio's tool extensions; the boss views import the namespace and call none of them.
    /// </summary>
    public static class DTToolsExtensions
    {
    }
}
