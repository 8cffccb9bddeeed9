using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// Random picks from lists, drawn from the engine's seeded random.
    /// </summary>
    public static class RandomListExtensions
    {
        /// <summary>
        /// An item drawn with a chance proportional to its weight; items of weight 0 or less are
        /// never drawn. Default when no item weighs anything.
        /// </summary>
        public static T Random<T>(this List<T> list, Func<T, int> weight)
        {
            int total = 0;
            foreach (var item in list)
            {
                total += Math.Max(0, weight(item));
            }
            if (total <= 0)
            {
                return default;
            }
            int draw = UnityEngine.Random.Range(0, total);
            foreach (var item in list)
            {
                draw -= Math.Max(0, weight(item));
                if (draw < 0)
                {
                    return item;
                }
            }
            return default;
        }
    }
}
