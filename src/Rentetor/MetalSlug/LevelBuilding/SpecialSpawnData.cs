using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A kind of special spawn point that rooms place on their tiles.
    /// </summary>
    [CreateAssetMenu(fileName = "SpecialSpawnData", menuName = "MetalSlug/LevelBuilding/SpecialSpawnData")]
    public class SpecialSpawnData : ScriptableObject
    {
    }
}
