using UnityEngine;

namespace Rentetor
{
    /// <summary>
    /// Extensions on transforms.
    /// </summary>
    public static class TransformExtensions
    {
        /// <summary>
        /// Puts the component's object at the position.
        /// </summary>
        public static void SetPosition(this Component component, Vector3 position) => component.transform.position = position;
    }
}
