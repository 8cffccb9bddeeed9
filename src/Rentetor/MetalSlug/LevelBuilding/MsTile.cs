using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A tile asset of a tilemap; a tile that makes a prop names the object holding the prop's
    /// modules.
    /// </summary>
    [CreateAssetMenu(fileName = "MsTile", menuName = "MetalSlug/LevelBuilding/MsTile")]
    public class MsTile : UnityEngine.Tilemaps.TileBase
    {
        [SerializeField] private GameObject _prop;

        public GameObject Prop => _prop;
    }
}
