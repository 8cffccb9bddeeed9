using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// Brings enemy reinforcements into the fight: the camera looks at each one as it shows up.
    /// </summary>
    [CreateAssetMenu(fileName = "SpawnEnemyReinforcementsFlowPostProcessor", menuName = "MetalSlug/Flow/SpawnEnemyReinforcementsFlowPostProcessor")]
    public class SpawnEnemyReinforcementsFlowPostProcessor : ScriptableObject
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private string _revealAnim = "reinforcement";

        /// <summary>
        /// Shows the unit that just came in, with its arrival animation.
        /// </summary>
        public IEnumerator Reveal(CharacterInstance unit)
        {
            yield return _flow.FocusUnit(unit);
            unit.View.Reveal();
            yield return unit.PlayAnimThenIdle(_revealAnim);
        }
    }
}
