using System.Collections.Generic;
using Rentetor.Extensions;
using UnityEngine;

namespace Rentetor
{
    /// <summary>
    /// Null checks that follow Unity's rule: a destroyed object counts as null.
    /// </summary>
    public static class ObjectExtensions
    {
        public static bool IsNull<T>(this T value) where T : class
            => value is Object unityObject ? unityObject == null : value == null;

        public static bool IsNotNull<T>(this T value) where T : class => !value.IsNull();

        /// <summary>
        /// The object, or a real null when it is destroyed, so that ?. can follow.
        /// </summary>
        public static T Safe<T>(this T value) where T : Object => value == null ? null : value;

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

        public static bool IsNullOrEmpty<T>(this Stack<T> stack) => stack == null || stack.Count == 0;

        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static bool IsFalse(this bool value) => !value;

        /// <summary>
        /// The position with x and y scaled.
        /// </summary>
        public static Vector3 Multiply(this Vector3 position, float x, float y) => new(position.x * x, position.y * y, position.z);

        public static Vector3 ToVector3(this Vector2 vector, float z = 0) => new(vector.x, vector.y, z);

        public static void DestroyGO(this Component component)
        {
            if (component != null)
            {
                Object.Destroy(component.gameObject);
            }
        }

        public static void SafeSetAlpha(this SpriteRenderer renderer, float alpha)
        {
            if (renderer != null)
            {
                renderer.SetAlpha(alpha);
            }
        }

        public static System.Collections.IEnumerator LerpAlpha(this SpriteRenderer renderer, float alpha, float duration)
            => Helpers.Coroutines.CoroutineHelper.Lerp(() => renderer.color.a, value => renderer.SafeSetAlpha(value), Mathf.Lerp, alpha, duration);

        /// <summary>
        /// The components of the type on the object and its children.
        /// </summary>
        public static Tools.PoolableList<T> PoolComponentsInChildren<T>(this Component component, bool includeInactive, out List<T> components)
        {
            var poolable = Tools.PoolableList<T>.Pool(out components);
            components.AddRange(component.GetComponentsInChildren<T>(includeInactive));
            return poolable;
        }

        /// <summary>
        /// Adds the item unless it is null or already in the list.
        /// </summary>
        public static void AddNotNullNoDuplicate<T>(this List<T> list, T item) where T : class
        {
            if (item.IsNotNull() && !list.Contains(item))
            {
                list.Add(item);
            }
        }

        public static void SafeSetGameobjectActive(this Component component, bool active)
        {
            if (component.IsNotNull())
            {
                component.gameObject.SetActive(active);
            }
        }
    }
}
