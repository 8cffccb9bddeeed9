using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Missions
{
    /// <summary>
    /// A named pool of rooms a mission may connect to the map; an asset, so that callers can tell
    /// pools apart by reference. An override, while set, is drawn instead of a random room.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionRoomPool", menuName = "MetalSlug/Missions/MissionRoomPool")]
    public class MissionRoomPool : ScriptableObject
    {
        /// <summary>
        /// Every room listed so far by a pool, by id, so that an override can name a room of
        /// another pool.
        /// </summary>
        private static readonly Dictionary<string, RoomHandle> s_listed = new();

        public string poolName;
        public List<RoomHandle> pool = new();

        [NonSerialized] private readonly List<string> _picked = new();

        /// <summary>
        /// The id of the room to draw instead of a random one; null for none.
        /// </summary>
        public string Override { get; set; }

        /// <summary>
        /// Adds the ids of the pool's rooms to the list.
        /// </summary>
        public void FillRooms(List<string> rooms)
        {
            foreach (var handle in pool)
            {
                s_listed[handle.Id] = handle;
                rooms.Add(handle.Id);
            }
        }

        public bool Contains(string id) => GetHandle(id) != null;

        public RoomHandle GetHandle(string id) => pool.Find(handle => handle.Id == id);

        /// <summary>
        /// The ids of the pool's rooms that were not picked since the last reset.
        /// </summary>
        public PoolableList<string> PoolRooms(out List<string> rooms)
        {
            var poolable = PoolableList<string>.Pool(out rooms);
            foreach (var handle in pool)
            {
                if (!_picked.Contains(handle.Id))
                {
                    rooms.AddNotNullNoDuplicate(handle.Id);
                }
            }
            return poolable;
        }

        /// <summary>
        /// The override room if one is set, otherwise a room picked at random among those not
        /// picked since the last reset.
        /// </summary>
        public RoomHandle GetRandom()
        {
            if (Override != null)
            {
                var room = GetHandle(Override);
                if (room != null || s_listed.TryGetValue(Override, out room))
                {
                    return room;
                }
            }
            using (PoolRooms(out var rooms))
            {
                var id = rooms.Random();
                _picked.Add(id);
                return GetHandle(id);
            }
        }

        public void ResetPick() => _picked.Clear();
    }
}
