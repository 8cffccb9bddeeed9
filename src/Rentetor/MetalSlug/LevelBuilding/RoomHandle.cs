using System;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A room that can be put on the map during a fight: its prefab, known by the room's id.
    /// </summary>
    [Serializable]
    public class RoomHandle
    {
        [SerializeField] private TacticMapRoom _room;

        public string Id => _room.Id;
        public TacticMapRoom Room => _room;
    }
}
