using Rentetor.MetalSlug.Characters;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// The sheet of an enemy unit.
    /// </summary>
    [CreateAssetMenu(fileName = "EnemySheet", menuName = "MetalSlug/EnemySheet")]
    public class EnemySheet : CharacterSheet
    {
    }
}
