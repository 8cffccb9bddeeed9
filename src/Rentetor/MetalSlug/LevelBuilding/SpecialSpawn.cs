using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A kind of special spawn point that a room lays out (a boss landing spot, a totem spot...).
    /// </summary>
    [CreateAssetMenu(fileName = "SpecialSpawnData", menuName = "MetalSlug/LevelBuilding/SpecialSpawnData")]
    public class SpecialSpawnData : ScriptableObject
    {
    }

    /// <summary>
    /// A special spawn point of a room: its kind, its cell, its id and the ids it leads to.
    /// </summary>
    [Serializable]
    public class SpecialSpawn
    {
        public SpecialSpawnData data;
        public Vector3Int position;
        public int id;
        public List<int> nextIds = new();
    }

    /// <summary>
    /// A tile asset of a tilemap.
    /// </summary>
    [CreateAssetMenu(fileName = "MsTile", menuName = "MetalSlug/LevelBuilding/MsTile")]
    public class MsTile : ScriptableObject
    {
    }
}
