using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// The units still in the fight: a dead enemy is out of it, a player's body stays (to be revived).
        /// </summary>
        public IEnumerable<CharacterInstance> Instances => _instances.Where(unit => unit.Alive || unit.IsPlayer());

        private readonly List<CharacterInstance> _assists = new();

        /// <summary>
        /// The unit joins the party, as an assist when asked.
        /// </summary>
        public void Add(CharacterInstance unit, bool isAssist = false)
        {
            _instances.AddNotNullNoDuplicate(unit);
            if (isAssist)
            {
                _assists.AddNotNullNoDuplicate(unit);
            }
        }

        public bool IsAssist(CharacterInstance unit) => _assists.Contains(unit);

        /// <summary>
        /// A living unit of the party on the node.
        /// </summary>
        public bool ContainsNode(Node node, out CharacterInstance unit)
        {
            unit = _instances.Find(u => u.IsNotNull() && u.Alive && u.CurrentNode == node);
            return unit != null;
        }

        public void KillAllImmediate() => _instances.KillAllImmediate(false);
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

        public static bool ContainsNode(this CharacterParty party, Node node, ref CharacterInstance unit)
        {
            bool found = party.ContainsNode(node, out var occupant);
            if (found)
            {
                unit = occupant;
            }
            return found;
        }

        /// <summary>
        /// The party's own units that the player can select, the dead ones too (to be revived);
        /// assists left out.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolAllSelectablePlayerUnits(this CharacterParty party, out List<CharacterInstance> units)
        {
            var poolable = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var unit in party.AllInstances)
            {
                if (unit.IsNotNull() && !party.IsAssist(unit))
                {
                    units.Add(unit);
                }
            }
            return poolable;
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

        /// <summary>
        /// The nodes the living units stand on.
        /// </summary>
        public static PoolableList<Node> PoolNodes(this List<CharacterInstance> units, ref List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var unit in units)
            {
                if (unit.IsNotNull() && unit.Alive && unit.CurrentNode != null)
                {
                    nodes.Add(unit.CurrentNode);
                }
            }
            return poolable;
        }

        /// <summary>
        /// Whether the player can select the unit: a living unit of the party.
        /// </summary>
        public static bool IsSelectable(this CharacterParty party, CharacterInstance unit)
            => unit.IsNotNull() && unit.Alive && party.AllInstances.Contains(unit);
    }
}
