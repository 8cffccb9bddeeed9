using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Damage
{
    /// <summary>
    /// Tells whether a dead player unit can still be revived: it must be one of the player party,
    /// and every rule of the fight must allow it.
    /// </summary>
    [CreateAssetMenu(fileName = "CanReviveComputer", menuName = "MetalSlug/Damage/CanReviveComputer")]
    public class CanReviveComputer : ScriptableObject
    {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private List<CanReviveBaseComputer> _rules = new();

        public bool CanRevive(CharacterInstance unit)
            => !unit.Alive && _playerParty.AllInstances.Contains(unit) && _rules.TrueForAll(rule => rule.Allows(unit));
    }
}
