using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.EnemyReinforcements
{
    /// <summary>
    /// The enemy reinforcements of the map: how many spawn next turn, and whether incubators come
    /// in place of the units.
    /// </summary>
    [CreateAssetMenu(fileName = "EnemyReinforcementsContext", menuName = "MetalSlug/TacticMap/EnemyReinforcementsContext")]
    public class EnemyReinforcementsContext : ScriptableObject
    {
        [SerializeField] private int _spawnsNextTurn;

        public int SpawnsNextTurn => _spawnsNextTurn;

        public void SetSpawnsForNextTurn(int count) => _spawnsNextTurn = count;

        public void SetReplaceByIncubators(bool replace)
        {
        }
    }
}
