using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// Brings in the enemy reinforcements; a spawned unit appears on its node when revealed.
    /// </summary>
    [CreateAssetMenu(fileName = "SpawnEnemyReinforcementsFlowPostProcessor", menuName = "MetalSlug/Flow/SpawnEnemyReinforcementsFlowPostProcessor")]
    public class SpawnEnemyReinforcementsFlowPostProcessor : ScriptableObject
    {
        /// <summary>
        /// Shows the unit (the reveal animation is a placeholder that ends at once).
        /// </summary>
        public IEnumerator Reveal(CharacterInstance unit)
        {
            unit.View?.Show();
            yield break;
        }
    }
}
