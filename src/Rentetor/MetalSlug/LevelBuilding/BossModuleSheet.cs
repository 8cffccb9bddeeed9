using System.Collections.Generic;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A part of a boss that carries its weapons.
    /// </summary>
    [CreateAssetMenu(fileName = "BossModuleSheet", menuName = "MetalSlug/BossModuleSheet")]
    public class BossModuleSheet : ScriptableObject
    {
        [SerializeField] private List<WeaponSheet> _weapons = new();

        public List<WeaponSheet> Weapons => _weapons;
    }
}
