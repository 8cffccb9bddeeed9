using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The units of one side, alive or dead, in the order they joined.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterParty", menuName = "MetalSlug/CharacterParty")]
    public class CharacterParty : ScriptableObject
    {
        private readonly List<CharacterInstance> _instances = new();

        public List<CharacterInstance> AllInstances => _instances;
        public IEnumerable<CharacterInstance> Instances => _instances;

        public void Add(CharacterInstance unit) => _instances.AddNotNullNoDuplicate(unit);
    }

    public static class CharacterPartyExtensions
    {
        /// <summary>
        /// The living units of the party that stand on the nodes.
        /// </summary>
        public static int UnitsInZoneCount(this CharacterParty party, List<Pathfinding.Node> zone)
        {
            int count = 0;
            foreach (var unit in party.AllInstances)
            {
                if (unit.IsNotNull() && unit.Alive && unit.CurrentNode != null && zone.Contains(unit.CurrentNode))
                {
                    count++;
                }
            }
            return count;
        }

        public static PoolableList<CharacterInstance> PoolActualPlayerUnitsAlive(this CharacterParty party,
            out List<CharacterInstance> units)
        {
            var poolable = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var unit in party.AllInstances)
            {
                if (unit.IsNotNull() && unit.Alive)
                {
                    units.Add(unit);
                }
            }
            return poolable;
        }
    }
}
