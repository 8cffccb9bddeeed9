using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A kind of special spawn point that a level designer places on a map, such as the tiles a
    /// boss may teleport or jump to.
    /// </summary>
    [CreateAssetMenu(fileName = "SpecialSpawnData", menuName = "MetalSlug/LevelBuilding/SpecialSpawnData")]
    public class SpecialSpawnData : ScriptableObject
    {
    }

    /// <summary>
    /// A special spawn point of a room: its kind, its id, the ids of the points it leads to, its
    /// cell and the direction a unit faces there (OMNI when any).
    /// </summary>
    [Serializable]
    public class SpecialSpawn
    {
        public SpecialSpawnData data;
        public int id;
        public List<int> nextIds = new();
        public Vector3Int position;
        public EDirection direction = EDirection.OMNI;
    }
}
