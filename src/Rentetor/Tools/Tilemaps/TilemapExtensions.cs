using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.Tools.Tilemaps
{
    /// <summary>
    /// Fades and walks of a tilemap's cells.
    /// </summary>
    public static class TilemapExtensions
    {
        /// <summary>
        /// The cells that hold a tile.
        /// </summary>
        public static IEnumerable<Vector3Int> EnumeratePositions(this Tilemap tilemap)
        {
            var bounds = tilemap.cellBounds;
            for (int x = bounds.xMin; x < bounds.xMax; x++)
            {
                for (int y = bounds.yMin; y < bounds.yMax; y++)
                {
                    for (int z = bounds.zMin; z < bounds.zMax; z++)
                    {
                        var position = new Vector3Int(x, y, z);
                        if (tilemap.HasTile(position))
                        {
                            yield return position;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fades the whole tilemap's colour to the colour over the duration.
        /// </summary>
        public static IEnumerator Lerp(this Tilemap tilemap, Color color, float duration)
            => CoroutineHelper.Lerp(() => tilemap.color, value => tilemap.color = value, Color.Lerp, color, duration);

        /// <summary>
        /// Fades one cell's colour to the colour over the duration.
        /// </summary>
        public static IEnumerator Lerp(this Tilemap tilemap, Vector3Int position, Color color, float duration)
            => CoroutineHelper.Lerp(() => tilemap.GetColor(position), value => tilemap.SetColor(position, value), Color.Lerp, color, duration);

        /// <summary>
        /// Plays the tilemaps' tile animations once from their first frame; a placeholder that
        /// ends at once.
        /// </summary>
        public static IEnumerator PlayOnceRoutine(this List<Tilemap> tilemaps)
        {
            foreach (var tilemap in tilemaps)
            {
                tilemap.SetAnimationFrame(0);
                tilemap.SetAnimationFlags(TileAnimationFlags.LoopOnce);
            }
            yield break;
        }
    }
}
