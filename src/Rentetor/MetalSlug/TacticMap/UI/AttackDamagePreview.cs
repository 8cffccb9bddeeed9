using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// The damage that the attack the player is previewing would deal to the boss, with the
    /// damage of the attacks synchronised with it; its owners are called back when it changes.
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
        private BossInstance _boss;
        private SAttackDamagePreview _preview;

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
        /// The previewed damage on the boss; false, with no damage, when no attack previews it.
        /// </summary>
        public bool TryGetDamage(BossInstance boss, out SAttackDamagePreview preview)
        {
            preview = boss != null && boss == _boss ? _preview : default;
            return boss != null && boss == _boss;
        }

        /// <summary>
        /// Sets the previewed damage on the boss (a null boss ends the preview) and calls back.
        /// </summary>
        public void Preview(BossInstance boss, int damage, int syncAttacksDamage)
        {
            _boss = boss;
            _preview = new SAttackDamagePreview { damage = damage, syncAttacksDamage = syncAttacksDamage };
            foreach (var callback in new List<Action>(_callbacks.Values))
            {
                callback();
            }
        }
    }
}
