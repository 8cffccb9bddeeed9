using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Missions
{
    /// <summary>
    /// The rooms a mission may connect on one side: a named pool drawn without repeats until the
    /// pick is reset.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionRoomPool", menuName = "MetalSlug/Missions/MissionRoomPool")]
    public class MissionRoomPool : ScriptableObject
    {
        public string poolName;
        [SerializeField] private List<RoomHandle> _rooms = new();

        private readonly List<RoomHandle> _picked = new();

        public void ResetPick() => _picked.Clear();

        /// <summary>
        /// A random room not picked since the last reset; any room once every one was picked.
        /// </summary>
        public RoomHandle GetRandom()
        {
            using (_rooms.Pool(out var candidates))
            {
                candidates.RemoveRange(_picked);
                var room = (candidates.Count > 0 ? candidates : _rooms).PopRandom();
                _picked.Add(room);
                return room;
            }
        }
    }
}
