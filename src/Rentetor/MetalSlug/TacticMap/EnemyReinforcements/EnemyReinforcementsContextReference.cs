/*
 * Lets an asset refer to an EnemyReinforcementsContext through the Reference base, created from
 * the asset menu.
 */
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.EnemyReinforcements
{
    [CreateAssetMenu(fileName = "EnemyReinforcementsContextReference", menuName = "MetalSlug/TacticMap/EnemyReinforcementsContextReference")]
    public class EnemyReinforcementsContextReference : Reference<EnemyReinforcementsContext>
    {
    }
}
