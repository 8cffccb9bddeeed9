using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Extensions on lists of units.
    /// </summary>
    public static class CharacterInstanceExtensions
    {
        /// <summary>
        /// The average position of the units.
        /// </summary>
        public static Vector3 Barycentre(this List<CharacterInstance> units)
        {
            Vector3 sum = Vector3.zero;
            foreach (var unit in units)
            {
                sum += unit.transform.position;
            }
            return units.Count > 0 ? sum * (1f / units.Count) : sum;
        }

        /// <summary>
        /// Adds one stack of the status with no source, or takes it off when add is false. An
        /// extension, so that AddStatus(null, status) keeps calling the unit's own method: a status
        /// converts to bool.
        /// </summary>
        public static void AddStatus(this CharacterInstance unit, Status status, bool add = true) => unit.AddStatus(null, status, add);

        /// <summary>
        /// The units that have lost some of the characteristic (their health), in list order.
        /// </summary>
        public static Rentetor.Tools.PoolableList<CharacterInstance> PoolUnitsWithDamage(this IEnumerable<CharacterInstance> units,
            Characteristics.Characteristic health, out List<CharacterInstance> damaged)
        {
            var poolable = Rentetor.Tools.PoolableList<CharacterInstance>.Pool(out damaged);
            foreach (var unit in units)
            {
                if (unit.IsNotNull() && unit.LostHP(health) > 0)
                {
                    damaged.Add(unit);
                }
            }
            return poolable;
        }

        public static void KillAllImmediate(this List<CharacterInstance> units, bool playAnim)
        {
            foreach (var unit in units)
            {
                unit.KillImmediate(playAnim);
            }
        }
    }
}
