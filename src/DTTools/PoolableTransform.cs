using UnityEngine;

namespace DTTools
{
    /// <summary>
    /// An item of a transform pool.
    /// </summary>
    public class PoolableTransform : MonoBehaviour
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
