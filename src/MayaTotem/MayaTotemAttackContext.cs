/*
 * Builds, announces and runs attacks for the Maya Totem boss from a pair of a boss module and one
 * of its weapons. GetAttacker equips that pair on the boss to get the attacking character.
 * CreateAttack passes it to the attack factory, aimed at a pivot node. DelayedAttack wraps the
 * result in a pooled delayed hit and has the AI controller announce it. The pre-process,
 * post-process and perform methods forward a ready attack to the serialized processors, and
 * ClearDelayedHit drops an attacker's pending hits from the shared list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.MayaTotem
{
    [CreateAssetMenu(fileName = "MayaTotemAttackContext", menuName = "MetalSlug/Bosses/MayaTotem/MayaTotemAttackContext")]
    internal class MayaTotemAttackContext : RentetorScriptableObject
    {
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackManager _attackManager;
        /// <summary>
        /// Used by PreProcessAttack, which calls the same PostProcess entry point as the
        /// post-process step.
        /// </summary>
        [SerializeField] private AttackPostProcess _attackPreProcess;
        [SerializeField] private AttackPostProcess _attackPostProcess;
        [SerializeField] private DelayedHitsListValue _delayedHits;
        [SerializeField] private SBossWeapon _crushWeapon;
        [SerializeField] private SBossWeapon _flameWeapon;

        internal SBossWeapon CrushWeapon => _crushWeapon;
        internal SBossWeapon FlameWeapon => _flameWeapon;

        [Serializable] internal struct SBossWeapon
        {
            [SerializeField] public BossModuleSheet module;
            [SerializeField] public WeaponSheet weapon;

            /// <summary>
            /// Both sheets can be assigned and the pair still be invalid, if the module's weapon
            /// list does not contain the weapon.
            /// </summary>
            public bool IsValid => weapon.IsNotNull() && module.IsNotNull() && module.Weapons.Contains(weapon);
            IEnumerable<WeaponSheet> GetWeapons => module?.Weapons;
        }

        internal CharacterInstance GetAttacker(MayaTotemInstance boss, SBossWeapon weapon) => boss.Equip(weapon.module, weapon.weapon);

        internal void ClearDelayedHit(MayaTotemInstance boss, SBossWeapon weapon)
        {
            // Equips the pair again to get the attacker whose entries are removed from the
            // delayed-hit list.
            var attacker = GetAttacker(boss, weapon);
            _delayedHits.ClearHits(attacker);
        }

        internal IEnumerator DelayedAttack(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss,
            SBossWeapon weapon, Node pivot, PoolableWrapper<DelayedHit> delayedHit)
        {
            var aiController = controller.GetAiController();
            // The using declaration disposes the attack when this coroutine ends, both after the
            // announcement finishes and at the early exit below.
            using var attack = CreateAttack(tacticMap, boss, weapon, pivot);
            if (attack is null)
            {
                Debug.LogError($"[MayaTotem]Can't compute attack to the pivot {pivot} with the weapon {weapon.weapon}", this);
                yield break;
            }

            // Written into the caller's wrapper so the caller can reach the pooled hit once this
            // routine has run.
            delayedHit.value = DelayedHit.Pool(attack);
            yield return aiController.AnnounceDelayedHit(tacticMap, delayedHit.value);

        }

        internal AttackContext CreateAttack(TacticMapGraph tacticMap, MayaTotemInstance boss, SBossWeapon weapon, Node pivot)
        {
            var attacker = GetAttacker(boss, weapon);
            // The pivot is passed for both node arguments of the factory call.
            var attack = _attackFactory.CreateAttack(tacticMap, attacker, pivot, pivot);
            // The factory may return null, which DelayedAttack logs; otherwise the boss is removed
            // from the targets so the attack does not hit the totem itself.
            attack?.RemoveTarget(boss);
            return attack;
        }

        internal IEnumerator PreProcessAttack(AttackContext attack) => _attackPreProcess.PostProcess(attack);
        internal IEnumerator ProstProcessAttack(AttackContext attack) => _attackPostProcess.PostProcess(attack);
        internal IEnumerator PerformAttack(AttackContext attack) => _attackManager.Attack(attack);
    }
}
