/*
 * Holds what a kind of unit is as an editor asset: the prefab to instantiate, its weapon, and the
 * characteristic values and abilities that callers look up.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;

namespace Rentetor.MetalSlug.Characters
{
    /// <summary>
    /// What a kind of unit is: its characteristics, abilities, weapon and prefab.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterSheet", menuName = "MetalSlug/CharacterSheet")]
    public class CharacterSheet : ScriptableObject
    {
        [SerializeField] private CharacterInstance _prefab;
        [SerializeField] private WeaponSheet _weapon;
        [SerializeField] private List<SCharacteristicValue> _characteristics = new();
        [SerializeField] private List<Ability> _abilities = new();

        public CharacterInstance Prefab => _prefab;
        public WeaponSheet Weapon => _weapon;

        /// <summary>
        /// Reads the first entry for that characteristic; a characteristic missing from the list
        /// reads as 0, so a missing entry and an entry of 0 give the same result.
        /// </summary>
        public int GetValue(Characteristic characteristic) => _characteristics.GetValue(characteristic);

        public bool HasAbility(Ability ability) => _abilities.Contains(ability);
    }
}
