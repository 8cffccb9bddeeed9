using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Heal
{
    /// <summary>
    /// Heals units up to their maximum health.
    /// </summary>
    [CreateAssetMenu(fileName = "HealManager", menuName = "MetalSlug/TacticMap/HealManager")]
    public class HealManager : ScriptableObject
    {
        public int MaxHP(CharacterInstance unit) => unit.MaxHP;

        public void Heal(CharacterInstance unit, int amount) => unit.Heal(amount);
    }
}
