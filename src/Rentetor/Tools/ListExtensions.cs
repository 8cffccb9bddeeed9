using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    public static class ListExtensions
    {
        /// <summary>
        /// Copies the items into a pooled list that the caller frees by disposing the handle.
        /// </summary>
        public static PoolableList<T> Pool<T>(this IEnumerable<T> items, out List<T> list) => PoolableList<T>.Pool(items, out list);

        /// <summary>
        /// Removes a random item from the list and returns it; default when the list is empty.
        /// </summary>
        public static T PopRandom<T>(this List<T> list)
        {
            if (list.Count == 0)
            {
                return default;
            }
            int index = UnityEngine.Random.Range(0, list.Count);
            T item = list[index];
            list.RemoveAt(index);
            return item;
        }

        public static T SafeGet<T>(this List<T> list, int index)
            => list != null && index >= 0 && index < list.Count ? list[index] : default;

        public static T Last<T>(this List<T> list) => list[list.Count - 1];

        public static T First<T>(this List<T> list) => list[0];

        /// <summary>
        /// Takes the last item off the list and gives it.
        /// </summary>
        public static T RemoveAndGetLast<T>(this List<T> list)
        {
            var item = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return item;
        }

        /// <summary>
        /// An item at random other than the excluded one; the default one when there is none.
        /// </summary>
        public static T RandomExcluding<T>(this List<T> list, T excluded)
        {
            using (list.Pool(out var candidates))
            {
                candidates.RemoveAll(item => Equals(item, excluded));
                return candidates.Random();
            }
        }

        /// <summary>
        /// An item at random among those the predicate does not exclude; the default one when
        /// there is none.
        /// </summary>
        public static T RandomExcluding<T>(this List<T> list, System.Func<T, bool> excluded)
        {
            using (list.Pool(out var candidates))
            {
                candidates.RemoveAll(item => excluded(item));
                return candidates.Random();
            }
        }

        /// <summary>
        /// Adds up to count distinct items of the list, drawn at random, to the result.
        /// </summary>
        public static void FillRandoms<T>(this List<T> list, int count, List<T> result)
        {
            using (list.Pool(out var candidates))
            {
                for (int i = 0; i < count && candidates.Count > 0; i++)
                {
                    result.Add(candidates.PopRandom());
                }
            }
        }

        /// <summary>
        /// Disposes every item, then empties the list.
        /// </summary>
        public static void FreeAndClear<T>(this List<T> list) where T : IDisposable
        {
            foreach (var item in list)
            {
                item?.Dispose();
            }
            list.Clear();
        }

        public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Remove(item);
            }
        }

        public static bool ContainsAny<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                if (collection.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes the list hold the same items as the source, in its order.
        /// </summary>
        public static void Synchronize<T>(this List<T> list, List<T> source)
        {
            list.Clear();
            list.AddRange(source);
        }

        /// <summary>
        /// Sorts by the value each item has in the dictionary, lowest first unless reversed; ties
        /// keep their order.
        /// </summary>
        public static void Sort<T>(this List<T> list, Dictionary<T, int> values, bool reverse = false)
        {
            using (list.Pool(out var copy))
            {
                list.Clear();
                foreach (var item in System.Linq.Enumerable.OrderBy(copy, item => reverse ? -values[item] : values[item]))
                {
                    list.Add(item);
                }
            }
        }

        /// <summary>
        /// The items' texts one after the other, the separator between them.
        /// </summary>
        public static string ConcatToString<T>(this List<T> list, string separator) => string.Join(separator, list);

        public static bool SafeRemove<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
            => key != null && dictionary.Remove(key);

        public static T SafeGetWithDefault<T>(this List<T> list, int index, T defaultValue)
            => list != null && index >= 0 && index < list.Count ? list[index] : defaultValue;

        public static int SafeCount<T>(this ICollection<T> collection) => collection?.Count ?? 0;

        /// <summary>
        /// Removes a random item from the list; false when the list is empty.
        /// </summary>
        public static bool TryRandomPop<T>(this List<T> list, out T item)
        {
            if (list.IsNullOrEmpty())
            {
                item = default;
                return false;
            }
            item = list.PopRandom();
            return true;
        }

        /// <summary>
        /// A random item, each item as likely as its weight; false when no item has a positive
        /// weight.
        /// </summary>
        public static bool TryRandom<T>(this List<T> list, Func<T, int> getWeight, out T item, out int index)
        {
            item = default;
            index = -1;
            int total = 0;
            foreach (var element in list ?? new List<T>())
            {
                total += Math.Max(0, getWeight(element));
            }
            if (total <= 0)
            {
                return false;
            }
            int pick = UnityEngine.Random.Range(0, total);
            for (index = 0; index < list.Count; index++)
            {
                pick -= Math.Max(0, getWeight(list[index]));
                if (pick < 0)
                {
                    break;
                }
            }
            item = list[index];
            return true;
        }

        /// <summary>
        /// An item drawn with a chance proportional to its weight; items of weight 0 or less are
        /// never drawn. Default when no item weighs anything.
        /// </summary>
        public static T Random<T>(this List<T> list, Func<T, int> weight) => list.TryRandom(weight, out var item, out _) ? item : default;

        /// <summary>
        /// Takes the last element off the list.
        /// </summary>
        public static void RemoveLast<T>(this List<T> list) => list.RemoveAt(list.Count - 1);

        /// <summary>
        /// The element at the index wrapped into the list, negative indices included.
        /// </summary>
        public static T GetModulo<T>(this List<T> list, int index) => list[index.PositiveModulo(list.Count)];
    }
}
