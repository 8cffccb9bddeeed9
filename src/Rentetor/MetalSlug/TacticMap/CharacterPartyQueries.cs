/*
 * Filters units into pooled lists and counts them. Each Pool method takes a list from
 * PoolableList, fills it and hands the filled list out through the out parameter. It also returns
 * the poolable, which the caller uses to give the list back, as the Count methods do with a using
 * block. The party queries all go through PoolAliveUnits, so their predicates only see units that
 * pass IsNotNull and are alive. UnitListQueries work on lists handed in and check only what each
 * method tests itself.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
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
            => party.PoolAliveUnits(unit => unit.HasAbility(ability), out units);

        public static int CountUnitsWithAbility(this CharacterParty party, Ability ability)
        {
            // Count is read inside the using block, before the pooled list goes back.
            using (party.PoolUnitsWithAbility(ability, out var units))
            {
                return units.Count;
            }
        }

        /// <summary>
        /// Matches by == on the sheet; a dead unit with the sheet is not counted.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsAliveWithSheet(this CharacterParty party, CharacterSheet sheet, out List<CharacterInstance> units)
            => party.PoolAliveUnits(unit => unit.Sheet == sheet, out units);

        public static int CountUnitsWithSheet(this CharacterParty party, CharacterSheet sheet)
        {
            using (party.PoolUnitsAliveWithSheet(sheet, out var units))
            {
                return units.Count;
            }
        }

        /// <summary>
        /// The nodes the living units stand on.
        /// </summary>
        public static PoolableList<Node> PoolNodes(this CharacterParty party, out List<Node> nodes)
        {
            // The ref overload from CharacterPartyExtensions is the one called here, and a ref
            // argument must be assigned first. Unlike the out overload in UnitListQueries, it
            // skips dead units, so a dead player's node is not listed.
            nodes = null;
            return party.AllInstances.PoolNodes(ref nodes);
        }

        public static PoolableList<CharacterInstance> PoolUnitsWithStatus(this CharacterParty party, Status status, out List<CharacterInstance> units)
            => party.PoolAliveUnits(unit => unit.HasStatus(status), out units);

        /// <summary>
        /// The living units of the party that match.
        /// </summary>
        private static PoolableList<CharacterInstance> PoolAliveUnits(this CharacterParty party, System.Predicate<CharacterInstance> match, out List<CharacterInstance> units)
        {
            // With an empty party the pooled list is still handed out, just empty.
            var poolable = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var unit in party.AllInstances)
            {
                // The && order keeps the predicate from seeing a unit that fails IsNotNull or is
                // dead.
                if (unit.IsNotNull() && unit.Alive && match(unit))
                {
                    units.Add(unit);
                }
            }
            return poolable;
        }
    }

    /// <summary>
    /// Lists of units, props and attack targets as the bosses read them.
    /// </summary>
    public static class UnitListQueries
    {
        /// <summary>
        /// The nodes the units stand on.
        /// </summary>
        public static PoolableList<Node> PoolNodes(this List<CharacterInstance> units, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var unit in units)
            {
                if (unit.CurrentNode != null)
                {
                    nodes.Add(unit.CurrentNode);
                }
            }
            return poolable;
        }

        /// <summary>
        /// The nodes the props stand on.
        /// </summary>
        public static PoolableList<Node> PoolNodes(this List<Destructible> props, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var prop in props)
            {
                nodes.AddRangeNotNullNoDuplicate(prop.Nodes);
            }
            return poolable;
        }

        public static PoolableList<CharacterInstance> PoolUnitsWithoutStatus(this List<CharacterInstance> units, Status status, out List<CharacterInstance> without)
        {
            var poolable = PoolableList<CharacterInstance>.Pool(out without);
            // FindAll keeps the units' order; its result is copied into the pooled list.
            without.AddRange(units.FindAll(unit => !unit.HasStatus(status)));
            return poolable;
        }

        /// <summary>
        /// A unit with no EnemySheet never counts: with sheets {A} and units of sheets A, A and
        /// none, the result is 2.
        /// </summary>
        public static int CountEnemiesMatchingSheet(this List<CharacterInstance> units, List<EnemySheet> sheets)
            => units.FindAll(unit => unit.EnemySheet != null && sheets.Contains(unit.EnemySheet)).Count;

        /// <summary>
        /// The units among the targets.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnits(this List<Target> targets, out List<CharacterInstance> units)
        {
            var poolable = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var target in targets)
            {
                // Reset for each target, since the ref argument must be assigned and only a true
                // result adds the unit.
                CharacterInstance unit = null;
                if (target.TryGetCharacterTarget(ref unit))
                {
                    units.Add(unit);
                }
            }
            return poolable;
        }
    }
}
