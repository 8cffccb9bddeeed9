using System.Collections.Generic;
using Rentetor.Extensions;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Random picks and list edits the bosses use; random draws go through UnityEngine.Random.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// A random item of the items; default when there are none.
        /// </summary>
        public static T PickRandom<T>(this IEnumerable<T> items)
        {
            using (items.Pool(out var list))
            {
                return list.Random();
            }
        }

        /// <summary>
        /// Removes the item at the index and returns it; default, removing nothing, when the index
        /// is out of the list.
        /// </summary>
        public static T RemoveAtAndGet<T>(this List<T> list, int index)
        {
            if (index < 0 || index >= list.Count)
            {
                return default;
            }
            T item = list[index];
            list.RemoveAt(index);
            return item;
        }

        /// <summary>
        /// Adds each item that is not null and not in the list yet.
        /// </summary>
        public static void AddRangeNotNullNoDuplicate<T>(this List<T> list, IEnumerable<T> items) where T : class
        {
            using (items.Pool(out var copy))
            {
                foreach (var item in copy)
                {
                    list.AddNotNullNoDuplicate(item);
                }
            }
        }

        /// <summary>
        /// That many different items of the list at random, or all of them when there are fewer.
        /// </summary>
        public static PoolableList<T> PoolRandoms<T>(this List<T> list, int count, out List<T> randoms)
        {
            var poolable = PoolableList<T>.Pool(out randoms);
            list.FillRandoms(count, randoms);
            return poolable;
        }

        /// <summary>
        /// Sorts by the value each item has in the dictionary, lowest first unless reversed; ties
        /// keep their order.
        /// </summary>
        public static void Sort<T>(this List<T> list, Dictionary<T, float> values, bool reverse = false)
        {
            using (list.Pool(out var copy))
            {
                list.Clear();
                list.AddRange(System.Linq.Enumerable.OrderBy(copy, item => reverse ? -values[item] : values[item]));
            }
        }

        /// <summary>
        /// Whether the value lies between range.x and range.y, both included.
        /// </summary>
        public static bool IsInRange(this Vector2Int range, int value) => value >= range.x && value <= range.y;

        /// <summary>
        /// Sets the renderer's colour alpha.
        /// </summary>
        public static void SetColorAlpha(this SpriteRenderer renderer, float alpha) => renderer.SetAlpha(alpha);
    }

    /// <summary>
    /// Marks a behaviour the scene sets up on load, so others find it registered from the start.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class SafeInitializeOnLoadAttribute : System.Attribute
    {
    }
}
