using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>
    /// How a weapon's shot plays: for now the frames its projectile takes before it fires.
    /// </summary>
    public class PoolableProjectileConfig
    {
        public int framesBeforeFire;

        /// <summary>
        /// Gives the config back to its pool.
        /// </summary>
        public void Free()
        {
            framesBeforeFire = 0;
            StaticPooler<PoolableProjectileConfig>.Release(this);
        }
    }

    /// <summary>
    /// The effects of the weapons: their projectile configs.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponFxTable", menuName = "MetalSlug/Weapons/WeaponFxTable")]
    public class WeaponFxTable : ScriptableObject
    {
        [Serializable]
        public class SProjectile
        {
            public WeaponSheet weapon;
            public int framesBeforeFire;
        }

        [SerializeField] private List<SProjectile> _projectiles = new();

        /// <summary>
        /// A pooled config of the weapon's projectile, whatever the direction; false when the
        /// weapon has none. Free the config when done.
        /// </summary>
        public bool TryGetProjectileConfig(WeaponSheet weapon, EDirection direction, ref PoolableProjectileConfig config)
        {
            var projectile = _projectiles.Find(p => p.weapon == weapon);
            if (projectile == null)
            {
                return false;
            }
            config = StaticPooler<PoolableProjectileConfig>.Get();
            config.framesBeforeFire = projectile.framesBeforeFire;
            return true;
        }
    }
}
