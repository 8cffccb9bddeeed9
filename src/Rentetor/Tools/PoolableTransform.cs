using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// An item of a TransformPoolerComponent.
    /// </summary>
    public class PoolableTransform : MonoBehaviour
    {
    }
}
