using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A special spawn point of the map, at its cell, with its id, the ids of the points it leads
    /// to and the direction a unit faces there.
    /// </summary>
    public class SpecialSpawn
    {
        public Vector3Int position;
        public int id;
        public List<int> nextIds = new();
        public EDirection direction;
    }
}
