using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.Missions
{
    /// <summary>
    /// A named pool of rooms a mission may connect to the map.
    /// </summary>
    [Serializable]
    public class MissionRoomPool
    {
        public string poolName;
        public List<RoomHandle> pool = new();

        [NonSerialized] private readonly List<string> _picked = new();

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
        /// A room picked at random among those not picked since the last reset.
        /// </summary>
        public RoomHandle GetRandom()
        {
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
