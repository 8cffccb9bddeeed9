using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// The sheet of a boss: its characteristics, abilities, footprint and health gauge step.
    /// </summary>
    [CreateAssetMenu(fileName = "BossSheet", menuName = "MetalSlug/BossSheet")]
    public class BossSheet : ScriptableObject
    {
        /// <summary>
        /// The footprint: Size.x tiles across, Size.y tiles long behind the boss's node.
        /// </summary>
        [Serializable]
        public class SPatron
        {
            public Vector2Int Size = Vector2Int.one;
        }

        [SerializeField] private SPatron _patron = new();
        [SerializeField] private List<SCharacteristicValue> _characteristics = new();
        [SerializeField] private List<Ability> _abilities = new();
        [SerializeField] private int _healthStep;

        [SerializeField] private string _animationPrefix;

        /// <summary>
        /// The prefix of the boss's animation table.
        /// </summary>
        public string AnimationPrefix => _animationPrefix;

        public SPatron GetPatron() => _patron;

        /// <summary>
        /// The health between two markers of the boss's health gauge; 0 for no markers.
        /// </summary>
        public int HealthStep => _healthStep;

        public int GetValue(Characteristic characteristic) => _characteristics.GetValue(characteristic);

        public bool HasAbility(Ability ability) => _abilities.Contains(ability);
    }
}
