using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A tile asset of a tilemap.
    /// </summary>
    [CreateAssetMenu(fileName = "MsTile", menuName = "MetalSlug/LevelBuilding/MsTile")]
    public class MsTile : UnityEngine.Tilemaps.TileBase
    {
    }
}
