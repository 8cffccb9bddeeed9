using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A kind of special spawn point laid on the rooms (boss jump targets, totem spots...).
    /// </summary>
    [CreateAssetMenu(fileName = "SpecialSpawnData", menuName = "MetalSlug/LevelBuilding/SpecialSpawnData")]
    public class SpecialSpawnData : ScriptableObject
    {
    }

    /// <summary>
    /// A special spawn point of a room: its kind, its cell, its id and the ids of the points that
    /// can follow it.
    /// </summary>
    [Serializable]
    public class SpecialSpawn
    {
        public SpecialSpawnData data;
        public Vector3Int position;
        public int id;
        public List<int> nextIds = new();
    }
}
