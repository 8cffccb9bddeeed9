using UnityEngine;

namespace Rentetor.Tools
{
    public static class RandomHelper
    {
        /// <summary>
        /// A random number between range.x and range.y, range.y included when inclusive.
        /// </summary>
        public static int RandomRange(this Vector2Int range, bool inclusive)
            => UnityEngine.Random.Range(range.x, inclusive ? range.y + 1 : range.y);

        public static bool FlipCoin() => UnityEngine.Random.Range(0, 2) == 0;

        /// <summary>
        /// A random number from min included to max excluded.
        /// </summary>
        public static int RandomRange(int min, int max) => UnityEngine.Random.Range(min, max);

        /// <summary>
        /// A random number from range.x included to range.y excluded.
        /// </summary>
        public static int RandomRange(Vector2Int range) => RandomRange(range, false);
    }
}
