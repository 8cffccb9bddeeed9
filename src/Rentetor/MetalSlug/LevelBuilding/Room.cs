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
        [SerializeField] private List<RoomTilemap> _tilemaps = new();

        public List<RoomTilemap> AllTilemaps => _tilemaps;

        public float Alpha { get; private set; } = 1;

        public void SetAlpha(float alpha = 1) => Alpha = alpha;
    }

    /// <summary>
    /// One tilemap of a room (floor, borders, breakable parts).
    /// </summary>
    [Serializable]
    public class RoomTilemap
    {
        public string name;
        public bool active = true;

        public void SafeSetGameobjectActive(bool toggle) => active = toggle;
    }

    /// <summary>
    /// The drop of a room's tilemaps when it is revealed; listeners hear each tilemap landing.
    /// </summary>
    public static class RoomReveal
    {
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

    /// <summary>
    /// A kind of special spawn point that rooms place on their tiles.
    /// </summary>
    [CreateAssetMenu(fileName = "SpecialSpawnData", menuName = "MetalSlug/LevelBuilding/SpecialSpawnData")]
    public class SpecialSpawnData : ScriptableObject
    {
    }
}
