using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A special spawn point of the map, at its cell.
    /// </summary>
    public class SpecialSpawn
    {
        public Vector3Int position;
    }
}
