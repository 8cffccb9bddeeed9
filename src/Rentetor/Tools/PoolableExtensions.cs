using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Picks, set operations and pooled copies on lists.
    /// </summary>
    public static class PoolableExtensions
    {
        /// <summary>
        /// A pooled copy of any collection's items.
        /// </summary>
        public static PoolableList<T> Pool<T>(IEnumerable<T> items, out List<T> copy) => items.Pool(out copy);

        /// <summary>
        /// An item at random, or the default one when the list is empty.
        /// </summary>
        public static T Random<T>(this List<T> list)
            => list.Count > 0 ? list[UnityEngine.Random.Range(0, list.Count)] : default;

        /// <summary>
        /// An item at random by weight; items of weight 0 or less are never picked, and the default
        /// one comes back when no item weighs anything.
        /// </summary>
        public static T Random<T>(this List<T> list, Func<T, float> weight)
        {
            float total = 0;
            foreach (var item in list)
            {
                total += Mathf.Max(0, weight(item));
            }
            if (total <= 0)
            {
                return default;
            }
            float pick = UnityEngine.Random.value * total;
            foreach (var item in list)
            {
                float w = Mathf.Max(0, weight(item));
                if (w <= 0)
                {
                    continue;
                }
                if (pick < w)
                {
                    return item;
                }
                pick -= w;
            }
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (weight(list[i]) > 0)
                {
                    return list[i];
                }
            }
            return default;
        }

        /// <summary>
        /// An item at random into the value, for the scope's time.
        /// </summary>
        public static SDisposableDummy Random<T>(this List<T> list, ref T value)
        {
            value = list.Random();
            return default;
        }

        /// <summary>
        /// Picks an item by the weights of the dictionary (items missing from it weigh 0).
        /// </summary>
        public static bool TryRandomDictionary<T>(this List<T> list, Dictionary<T, int> weights, out T item, out int weight)
        {
            var captured = weights;
            item = list.Random(i => captured.TryGetValue(i, out var w) ? w : 0);
            weight = item != null && weights.TryGetValue(item, out var found) ? found : 0;
            return weight > 0;
        }

        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static bool TryGet<T>(this List<T> list, int index, out T item)
        {
            bool found = index >= 0 && index < list.Count;
            item = found ? list[index] : default;
            return found;
        }

        /// <summary>
        /// True when every item is in the list.
        /// </summary>
        public static bool Contains<T>(this List<T> list, List<T> items)
        {
            foreach (var item in items)
            {
                if (!list.Contains(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps only the items that are also in the other list.
        /// </summary>
        public static void IntersectWith<T>(this List<T> list, List<T> other) => list.RemoveAll(item => !other.Contains(item));

        /// <summary>
        /// The items that are also in the other list.
        /// </summary>
        public static List<T> Intersect<T>(this List<T> list, List<T> other) => list.FindAll(other.Contains);

        /// <summary>
        /// The items that are not in the other list.
        /// </summary>
        public static List<T> Except<T>(this List<T> list, List<T> other) => list.FindAll(item => !other.Contains(item));

        /// <summary>
        /// Adds the value unless the list holds it already.
        /// </summary>
        public static void AddNotNullNoDuplicate<T>(this List<T> list, T item) where T : struct
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        public static void SafeAddOrReplace<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (key != null)
            {
                dictionary[key] = value;
            }
        }

        public static bool TryGetKeyWithValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue value, out TKey key)
        {
            foreach (var pair in dictionary)
            {
                if (Equals(pair.Value, value))
                {
                    key = pair.Key;
                    return true;
                }
            }
            key = default;
            return false;
        }
    }
}
