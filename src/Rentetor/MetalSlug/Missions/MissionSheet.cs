using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Missions
{
    /// <summary>
    /// A mission's map: its first rooms (the first ones revealed) and the boss that starts in it.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionSheet", menuName = "MetalSlug/Missions/MissionSheet")]
    public class MissionSheet : ScriptableObject
    {
        [SerializeField] private List<RoomHandle> _rooms = new();
        [SerializeField] private int _revealedRooms = 1;
        [SerializeField] private BossSheet _boss;
        [SerializeField] private BossInstance _bossPrefab;

        public List<RoomHandle> Rooms => _rooms;
        public int RevealedRooms => _revealedRooms;
        public BossSheet Boss => _boss;
        public BossInstance BossPrefab => _bossPrefab;
    }
}
