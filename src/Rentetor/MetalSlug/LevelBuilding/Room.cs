using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// The drawn part of a room: its tilemaps, shown and hidden by name.
    /// </summary>
    public class Room : MonoBehaviour
    {
        /// <summary>
        /// The room's tilemaps: the RoomTilemap parts of its children, inactive ones included.
        /// </summary>
        public List<RoomTilemap> AllTilemaps => new(GetComponentsInChildren<RoomTilemap>(true));

        public void SetAlpha(float alpha = 1)
        {
        }
    }

    /// <summary>
    /// The drop of a room's tilemaps when it is revealed; listeners hear each tilemap landing.
    /// </summary>
    public static class RoomReveal
    {
        /// <summary>
        /// Whether the next room reveals show with the water effect or the plain one.
        /// </summary>
        public static bool UseWaterFx { get; set; }

        private static Action _onTilemapDrop;

        public static void ListenTilemapDrop(Action callback, bool add)
        {
            if (add)
            {
                _onTilemapDrop += callback;
            }
            else
            {
                _onTilemapDrop -= callback;
            }
        }

        internal static void TilemapDropped() => _onTilemapDrop?.Invoke();
    }
}
