using System.Collections.Generic;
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
