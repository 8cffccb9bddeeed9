/*
 * A boss instance with no body of its own that stands for enemy characters in an enemy party,
 * matched by enemy sheet. Units are found lazily: the first lookup for a sheet scans the party,
 * caches the match, subscribes it to the update callback and raises the new-character event that
 * controllers use to finish deferred restores. Life, health, abilities and desync are gathered
 * over the cached units only, so they reflect just the sheets that have been looked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    public class BossInstanceCharacterProxy : BossInstance, IEntityGroup
    {
        [SerializeField]
        CharacterParty _enemyParty;

        /// <summary>
        /// A cache of found units keyed by sheet. It is created on first access through Instances.
        /// </summary>
        Dictionary<EnemySheet, CharacterInstance> _instances;
        Dictionary<EnemySheet, CharacterInstance> Instances
            => _instances ??= new();

        internal IEnumerable<EnemySheet> GetSheets => Instances.Keys;
        internal IEnumerable<CharacterInstance> GetInstances => Instances.Values;
        internal bool TryGetCharacterInstance(EnemySheet sheet, out CharacterInstance unit)
        {
            if (Instances.TryGetValue(sheet, out unit))
                return true;
            // An empty or null party finds nothing and leaves the cache untouched.
            if (_enemyParty.AllInstances.IsNullOrEmpty())
            {
                unit = null;
                return false;
            }

            foreach (var possibleUnit in _enemyParty.AllInstances)
            {
                if (possibleUnit.EnemySheet == sheet)
                {
                    // Only the first party member with the sheet is cached. Later lookups return
                    // it from the dictionary without scanning or raising the event again.
                    Instances.Add(sheet, possibleUnit);
                    possibleUnit.RegisterUpdateCallback(OnUpdateCallback, true);
                    _onNewCharacter?.Invoke(possibleUnit);
                    unit = possibleUnit;
                    return true;
                }
            }

            unit = null;
            return false;
        }

        Action _onUpdateCallback;
        /// <summary>
        /// The delegate is cached so the same instance is passed when subscribing and
        /// unsubscribing, which removal needs in order to match.
        /// </summary>
        private Action OnUpdateCallback => _onUpdateCallback
            ??= CallUpdateCallback;

        event Action<CharacterInstance> _onNewCharacter;
        internal void RegisterOnNewCharacter(Action<CharacterInstance> callback, bool toggle)
        {
            if (toggle)
                _onNewCharacter += callback;
            else
                _onNewCharacter -= callback;
        }

        /// <summary>
        /// Returns the first cached unit in dictionary enumeration order, or null when nothing has
        /// been found yet.
        /// </summary>
        internal CharacterInstance FirstUnit
        {
            get
            {
                foreach (var unit in GetInstances)
                    return unit;
                
                return null;
            }
        }



        public override void Show()
        {
        }

        // OVERRIDES

        public override bool Alive
        {
            get
            {
                // Before any unit has been cached, the boss counts as alive. After that, it is
                // alive while at least one cached unit is.
                if (_instances.IsNullOrEmpty())
                    return true;
                foreach (var entry in Instances.Values)
                {
                    if (entry.Alive)
                        return true;
                }

                return false;
            }
        }
        public override int HealthPoints
        {
            get
            {
                if (_instances.IsNullOrEmpty())
                    return 0;
                int health = 0;
                // Dead units add nothing. For example, living units at 40 and 25 HP plus a dead
                // one give 65.
                foreach (var entry in Instances.Values)
                {
                    if (!entry.Alive)
                        continue;
                    health += entry.HP;
                }

                return health;
            }
        }

        public override int MaxHealthPoints
        {
            get
            {
                if (_instances.IsNullOrEmpty())
                    return 0;
                int health = 0;
                // Unlike HealthPoints, dead units still count toward the maximum, so the total
                // does not shrink when one of them dies.
                foreach (var entry in Instances.Values)
                {
                    health += entry.GetCharacterValueIgnoreVehicle(_health);
                }

                return health;
            }
        }

        /// <summary>
        /// The proxy has no position or facing of its own: the direction is MAX, the node is null
        /// and the node list is empty.
        /// </summary>
        public override EDirection CurrentDirection => EDirection.MAX;

        public override Node CurrentNode => null;

        public override NodeList GetNodes(TacticMapGraph graph) => NodeList.Get();
        public override IEnumerator Init(BossSheet sheet, TacticMapGraph graph, Node node)
        {
            // Init resets the proxy. Each cached unit is unsubscribed from the update callback and
            // the cache is cleared, so units are looked up again on the next request.
            name = "Dummy BossInstance";
            Sheet = sheet;
            foreach (var instance in Instances.Values)
            {
                instance.RegisterUpdateCallback(OnUpdateCallback, false);
            }
            Instances.Clear();
            yield break;
        }
        public override void SetupNodes(TacticMapGraph graph) { }

        /// <summary>
        /// Living cached units are checked first, then the base instance.
        /// </summary>
        public override bool HasAbility(Ability ability)
        {
            foreach (var entry in Instances.Values)
            {
                if (!entry.Alive)
                    continue;
                if (entry.HasAbility(ability))
                    return true;
            }
            return base.HasAbility(ability);
        }
        public override bool IsDesync()
        {
            foreach (var entry in Instances.Values)
            {
                if (!entry.Alive)
                    continue;
                if (entry.IsDesynchronized())
                    return true;
            }
            return base.IsDesync();
        }
        
        /// <summary>
        /// Adds every cached unit, dead or alive, to the caller's list. Party members that have not
        /// been looked up are left out.
        /// </summary>
        public void FillEntities(List<SEntity> entities)
        {
            foreach (var entry in Instances.Values)
            {
                entities.Add(entry);
            }
        }
    }
}
