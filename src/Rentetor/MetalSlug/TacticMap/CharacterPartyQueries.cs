using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characters;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The living units of a party that have an ability, a sheet or a status. Dead units are out of
    /// the fight and never counted.
    /// </summary>
    public static class CharacterPartyQueries
    {
        public static PoolableList<CharacterInstance> PoolUnitsWithAbility(this CharacterParty party, Ability ability, out List<CharacterInstance> units)
        {
            var poolable = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var unit in party.AllInstances)
            {
                if (unit.IsNotNull() && unit.Alive && unit.HasAbility(ability))
                {
                    units.Add(unit);
                }
            }
            return poolable;
        }

        public static int CountUnitsWithAbility(this CharacterParty party, Ability ability)
        {
            using (party.PoolUnitsWithAbility(ability, out var units))
            {
                return units.Count;
            }
        }

        public static PoolableList<CharacterInstance> PoolUnitsAliveWithSheet(this CharacterParty party, CharacterSheet sheet, out List<CharacterInstance> units)
        {
            var poolable = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var unit in party.AllInstances)
            {
                if (unit.IsNotNull() && unit.Alive && unit.Sheet == sheet)
                {
                    units.Add(unit);
                }
            }
            return poolable;
        }

        public static PoolableList<CharacterInstance> PoolUnitsWithStatus(this CharacterParty party, Status status, out List<CharacterInstance> units)
        {
            var poolable = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var unit in party.AllInstances)
            {
                if (unit.IsNotNull() && unit.Alive && unit.HasStatus(status))
                {
                    units.Add(unit);
                }
            }
            return poolable;
        }
    }
}
