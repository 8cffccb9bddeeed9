using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// The damage that the attack being previewed would deal to the boss, with its sync attacks;
    /// the registered owners are called back when it changes.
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
        private BossInstance _target;
        private SAttackDamagePreview _preview;

        public void Register(object owner, Action callback, bool register)
        {
            if (register)
            {
                _callbacks[owner] = callback;
            }
            else
            {
                _callbacks.Remove(owner);
            }
        }

        /// <summary>
        /// Previews the damage on the boss (or clears the preview with null) and calls back.
        /// </summary>
        public void SetPreview(BossInstance target, int damage, int syncAttacksDamage)
        {
            _target = target;
            _preview = new SAttackDamagePreview { damage = damage, syncAttacksDamage = syncAttacksDamage };
            foreach (var callback in new List<Action>(_callbacks.Values))
            {
                callback();
            }
        }

        public bool TryGetDamage(BossInstance boss, ref SAttackDamagePreview preview)
        {
            if (boss == null || boss != _target)
            {
                return false;
            }
            preview = _preview;
            return true;
        }
    }
}
