using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Missions
{
    /// <summary>
    /// A room that a mission can add to the map: the room's prefab.
    /// </summary>
    [Serializable]
    public class RoomHandle
    {
        public TacticMapRoom room;

        public string Id => room != null ? room.Id : null;
    }

    /// <summary>
    /// The rooms a mission draws from. Each room is drawn once until the picks are reset; an
    /// override, while set, is drawn instead.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionRoomPool", menuName = "MetalSlug/Missions/MissionRoomPool")]
    public class MissionRoomPool : ScriptableObject
    {
        /// <summary>
        /// Every room listed so far by a pool, by id, so that an override can name a room of
        /// another pool.
        /// </summary>
        private static readonly Dictionary<string, RoomHandle> s_listed = new();

        [SerializeField] private List<RoomHandle> _rooms = new();

        private readonly List<RoomHandle> _picks = new();

        /// <summary>
        /// The id of the room to draw instead of a random one; null for none.
        /// </summary>
        public string Override { get; set; }

        /// <summary>
        /// Adds the ids of the pool's rooms to the list.
        /// </summary>
        public void FillRooms(List<string> rooms)
        {
            foreach (var room in _rooms)
            {
                s_listed[room.Id] = room;
                rooms.Add(room.Id);
            }
        }

        public bool Contains(string id) => id != null && _rooms.Exists(room => room.Id == id);

        /// <summary>
        /// Puts every room of the pool back in the draw.
        /// </summary>
        public void ResetPick()
        {
            _picks.Clear();
            _picks.AddRange(_rooms);
        }

        /// <summary>
        /// The override room if one is set, otherwise a room drawn from those not drawn yet.
        /// </summary>
        public RoomHandle GetRandom()
        {
            if (Override != null)
            {
                var room = _rooms.Find(r => r.Id == Override);
                if (room != null || s_listed.TryGetValue(Override, out room))
                {
                    return room;
                }
            }
            return _picks.PopRandom();
        }
    }
}
