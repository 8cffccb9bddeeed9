/*
 * Manages a boss's supporter units: placing an initial group, topping them up, turning living
 * supporters into buffs on Context.ONeil, and taking buffs away when supporters die. Supporter
 * kinds come from the serialized config list. Each unit is counted by its CharacterSheet, spawned
 * by its EnemySheet and, when killed, matched by that EnemySheet. Buffs take two forms, a status
 * and modifiers charged as EXTERNAL. Coroutines yield the Context's camera, animation and effect
 * steps so they play one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
    [Serializable]
    public class OneilSupporters
    {
        /// <summary>
        /// maxSupporters caps the total counted across all supporter sheets, and maxSupportersSpawn
        /// caps how many units one TrySpawn call adds. initialSupportersAmount is how many random
        /// initial spawn points InitialSpawn fills.
        /// </summary>
        [Serializable]
        public class SpawnConfig
        {
            public SpecialSpawnData spawnPoint;
            public SpecialSpawnData initialSpawnPoint;
            public int maxSupporters = 4;
            public int maxSupportersSpawn = 1;
            public int initialSupportersAmount = 2;
            public float delayAfterSpawn = 1;
        }
        
        [Serializable]
        public struct SSupporter
        {
            public CharacterSheet sheet;
            public EnemySheet enemy;
            public string anim;
            public string feedback;
            public ModifiersSheet modifiers;
            public Status status;
            /// <summary>
            /// When set, a supporter with no attack points left gives no buff in ApplyBuff.
            /// </summary>
            public bool requiresActionPoint;
        }
        
        [SerializeField, Header("Spawn")]
        private SpawnConfig _spawn;
        
        [SerializeField]
        private SpawnEnemyReinforcementsFlowPostProcessor _reinforcements;
        
        [SerializeField, Header("Sheets")]
        private List<SSupporter> _supporterConfigs;

        [SerializeField, Header("FXs")]
        private FxSortHandle _buff;
        [SerializeField]
        private FxSortHandle _debuff;
        
        [SerializeField]
        private AudioEvent _killedSupporterSfx;
        
        [SerializeField]
        private AudioEvent _cheerSfx;
        
        [SerializeField]
        private AudioEvent _tauntSfx;

        [SerializeField, Header("Narration")]
        private BossMargaretReaction _buffReaction;
        
        internal OneilContext Context { get; set; }

        public IEnumerator InitialSpawn()
        {
            // Both pools stay open across every yield below, so the node lists remain valid until
            // the last spawn finishes.
            using (Context.Graph.PoolSpecialSpawnPoints(_spawn.initialSpawnPoint, false, out var spawnNodes))
            using (spawnNodes.PoolRandoms(_spawn.initialSupportersAmount, out var nodes))
            {
                foreach (var node in nodes)
                {
                    yield return Spawn(node);
                }
            }
        }

        public IEnumerator ApplyBuffs()
        {
            // External modifiers are consumed first, so SupporterBuffs rebuilds them from the
            // supporters alive at this moment rather than adding to earlier ones.
            yield return RemoveBuffs();
            yield return SupporterBuffs();
        }
        
        public IEnumerator TrySpawn()
        {
            if (!CanSpawn(out var toSpawn))
            {
                yield break;
            }

            for (int i = 0; i < toSpawn; i++ )
            {
                yield return Spawn();
            }
        }
        
        public void FillChoices(List<SAttackChoice> attacks)
        {
            attacks.Add(new SAttackChoice("Initial Spawn", null, InitialSpawn));
            
            attacks.Add(new SAttackChoice("Try Spawn",  null, TrySpawn));
            attacks.Add(new SAttackChoice("Buffs",  null, ApplyBuffs));
            attacks.Add(new SAttackChoice("Remove Buffs",  null, RemoveBuffs));
        }

        public IEnumerator OnSupporterKilled(AttackContext attack)
        {
            using (attack.PoolUnitsKilledRecursive(out var killedUnits))
            {
                foreach (var killed in killedUnits)
                {
                    foreach (var supporter in _supporterConfigs)
                    {
                        // Kills are matched by EnemySheet, while SupportersCount uses
                        // CharacterSheet. The inner loop does not stop at a match, so every config
                        // whose enemy matches is applied.
                        if (killed.EnemySheet != supporter.enemy)
                        {
                            continue;
                        }

                        // A config with a status has that status applied with the false flag and
                        // the attack bonus removed. Modifiers are consumed only when no status is
                        // set.
                        if (supporter.status.IsNotNull())
                        {
                            Context.ONeil.AddStatus(supporter.status, false);
                            Context.Attack.RemoveAttackBonus();
                        }
                        else if (supporter.modifiers.IsNotNull())
                        {
                            Context.ONeil.ConsumeModifiers(EChargeType.EXTERNAL);
                        }
                    }
                }
                
                // These effects run once after the loop, whether or not any killed unit matched a
                // supporter.
                yield return Context.Focus();
                Context.PlayCurrentPosition(_killedSupporterSfx);
                yield return Context.Play(_debuff);
                Context.Graph.RedrawView();
            }
        }
        
        private bool CanSpawn(out int toSpawn)
        {
            var count = SupportersCount();
            if (count >= _spawn.maxSupporters)
            {
                toSpawn = 0;
                return false;
            }

            // Example: with maxSupporters 4, maxSupportersSpawn 1 and three counted, min(1, 1) =
            // 1. With two counted and maxSupportersSpawn 3, min(2, 3) = 2. At four or more,
            // nothing spawns.
            toSpawn = Mathf.Min(_spawn.maxSupporters - count, _spawn.maxSupportersSpawn);
            return true;
        }

        private int SupportersCount()
        {
            var count = 0;

            foreach (var config in _supporterConfigs)
            {
                count += Context.enemyParty.CountUnitsWithSheet(config.sheet);
            }

            return count;
        }

        private IEnumerator Spawn()
        {
            // This overload has no yield, so it runs at once: it picks a node and returns the
            // coroutine. The pools are disposed before that coroutine runs, and only the chosen
            // node is carried forward.
            using (Context.Graph.PoolSpecialSpawnPoints(_spawn.spawnPoint, false, out var spawnNodes))
            using (Context.Graph.PoolAvailableReinforcementNodes(out var availableNodes))
            {
                // Configured spawn points take priority; the general reinforcement nodes are used
                // only when there are none.
                var node = (spawnNodes.IsNullOrEmpty() ? availableNodes : spawnNodes).Random();
                
                return Spawn(node);
            }
        }

        private IEnumerator Spawn(Node node)
        {
            if (node == null)
            {
                yield break;
            }
                
            // Picks the config with the fewest units. Ties keep the earlier entry, so with counts
            // 2, 0, 0 the second config wins. An empty list yields default(SSupporter).
            var supporter = GetLowestCount();
                
            yield return Context.flow.FocusNode(node);
            yield return Context.tacticMapFactory.SpawnEnemy(Context.Graph, supporter.enemy, node, EDirection.LeftToRight);

            // The spawned unit is looked up on the node and handed to the reinforcement post
            // processor for its reveal.
            if (Context.Graph.TryFindCharacterOnNode(node, out var instance))
            {
                yield return _reinforcements.Reveal(instance);
            }
        }

        private SSupporter GetLowestCount()
        {
            var lowest = int.MaxValue;
            var selected = default(SSupporter);

            foreach (var config in _supporterConfigs)
            {
                var current = Context.enemyParty.CountUnitsWithSheet(config.sheet);
                if (current < lowest)
                {
                    lowest = current;
                    selected = config;
                }
            }
            return selected;
        }

        private IEnumerator RemoveBuffs()
        {
            yield return Context.Focus();
                
            foreach (var supporter in _supporterConfigs)
            {
                // Each config's status is applied with the false flag, as OnSupporterKilled does
                // for a dead supporter. After that, all EXTERNAL modifiers are consumed.
                Context.ONeil.AddStatus(supporter.status, false);
            }
                
            Context.ONeil.ConsumeModifiers(EChargeType.EXTERNAL);
            yield return Context.Play(_debuff);
        }
        
        private IEnumerator SupporterBuffs()
        {
            int count = 0;
            
            foreach (var config in _supporterConfigs)
            {
                using (Context.enemyParty.PoolUnitsAliveWithSheet(config.sheet, out var supporters))
                {
                    // count includes supporters that ApplyBuff skips for lacking attack points, so
                    // the reaction plays whenever any supporter of these sheets is alive.
                    count += supporters.Count;
                    
                    foreach (var supporter in supporters)
                    {
                        yield return ApplyBuff(supporter, config);
                    }
                }
            }

            if (count > 0)
            {
                yield return Context.MargaretReaction(_buffReaction, Context.ONeil);
            }
            
        }

        private IEnumerator ApplyBuff(CharacterInstance supporter, SSupporter config)
        {
            if (config.requiresActionPoint && supporter.AttackPoints <= 0)
            {
                yield break;
            }
            
            yield return Context.flow.FocusUnit(supporter);
            
            // The cheer sound is not awaited, so it plays alongside the animation.
            Context.Play(_cheerSfx, supporter.CurrentNode);
            yield return supporter.PlayAnim(config.anim, EDirection.Front);

            if (config.modifiers.IsNotNull())
            {
                // Modifiers go on with the EXTERNAL charge type, the type that RemoveBuffs and
                // OnSupporterKilled consume.
                Context.ONeil.AddModifiers(config.modifiers.GetModifiers, EChargeType.EXTERNAL, 1);
            }

            if (config.status.IsNotNull())
            {
                Context.ONeil.AddStatus(config.status);
            }
            
            yield return Context.flow.Camera.FocusNode(Context.ONeil.CurrentNode);
            Context.PlayCurrentPosition(_tauntSfx);
            yield return Context.Play(_buff);
        }
    }
}
