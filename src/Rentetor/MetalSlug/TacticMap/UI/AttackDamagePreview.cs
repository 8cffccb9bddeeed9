using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// The attack the player is aiming, with the sync attacks that go with it: what it would deal,
    /// and the callbacks of the views that show it, called each time the preview changes.
    /// </summary>
    [CreateAssetMenu(fileName = "AttackDamagePreview", menuName = "MetalSlug/UI/AttackDamagePreview")]
    public class AttackDamagePreview : ScriptableObject
    {
        public struct SAttackDamagePreview
        {
            public int damage;
            public int syncAttacksDamage;
        }

        private readonly Dictionary<object, Action> _callbacks = new();
        private readonly List<AttackContext> _syncAttacks = new();
        private AttackContext _attack;

        /// <summary>
        /// Previews the attack and its sync attacks (nothing when the attack is null), then calls
        /// every registered callback. Clear the preview before the attacks are freed.
        /// </summary>
        public void Preview(AttackContext attack, List<AttackContext> syncAttacks = null)
        {
            _attack = attack;
            _syncAttacks.Clear();
            if (syncAttacks != null)
            {
                _syncAttacks.AddRange(syncAttacks);
            }
            // A callback may register again while it runs.
            using (_callbacks.Values.Pool(out var callbacks))
            {
                foreach (var callback in callbacks)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// One callback per owner: registering again replaces it.
        /// </summary>
        public void Register(object owner, Action callback, bool toggle)
        {
            if (toggle)
            {
                _callbacks[owner] = callback;
            }
            else
            {
                _callbacks.Remove(owner);
            }
        }

        /// <summary>
        /// The damage the previewed attack, and apart its sync attacks, would deal to the boss (to
        /// the units it is made of, for a group); false when no attack is previewed.
        /// </summary>
        public bool TryGetDamage(BossInstance boss, out SAttackDamagePreview damage)
        {
            damage = default;
            damage.damage = GetDamage(_attack, boss);
            foreach (var attack in _syncAttacks)
            {
                damage.syncAttacksDamage += GetDamage(attack, boss);
            }
            return _attack != null;
        }

        private static int GetDamage(AttackContext attack, BossInstance boss)
        {
            int damage = 0;
            if (attack == null || boss.IsNull())
            {
                return damage;
            }
            using (PoolableList<SEntity>.Pool(out var entities))
            {
                (boss as IEntityGroup)?.FillEntities(entities);
                foreach (var hit in attack.Hits)
                {
                    foreach (var target in hit.Targets)
                    {
                        if (target.Boss == boss || target.Character.IsNotNull() && entities.Exists(entity => entity.character == target.Character))
                        {
                            damage += hit.Damages.TryGetValue(target, out var value) ? value : 0;
                        }
                    }
                }
            }
            return damage;
        }
    }

    public static class AttackDamagePreviewExtensions
    {
        /// <summary>
        /// TryGetDamage into a value the caller already holds.
        /// </summary>
        public static bool TryGetDamage(this AttackDamagePreview preview, BossInstance boss, ref AttackDamagePreview.SAttackDamagePreview damage)
            => preview.TryGetDamage(boss, out damage);
    }
}
