/*
 * UI element listing the characters behind a boss character proxy. It flags whether the boss is a
 * proxy, sizes the pooled items to the character count and sets up one item per character. A null
 * or non-proxy boss sets the flag to false and brings the items down to zero.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;

namespace Rentetor.MetalSlug.Bosses.UI
{
    public class BossCharacterProxyView : BossInstanceUiElement
    {
        [SerializeField] private BoolTarget _isProxy;
        [SerializeField] private BossProxyPooler _pooler;
        [SerializeField] private List<CharacterInstanceUIControllerItem> _items;

        protected override void SetUp(BossInstance instance)
        {
            if (instance.IsNull()
                || instance is not BossInstanceCharacterProxy proxy)
            {
                _isProxy.SafeSetValue(false);
                _pooler.FreeOrGetCount(_items, 0);
                return;
            }

            // The instance list is pooled and returned once the items are set up; FreeOrGetCount
            // runs before the loop that indexes _items up to count.
            using (proxy.GetInstances.Pool(out List<CharacterInstance> instances))
            {
                _isProxy.SafeSetValue(true);
                int count = instances.Count;
                _pooler.FreeOrGetCount(_items, count);

                for (int i = 0; i < count; i++)
                {
                    CharacterInstance character = instances[i];
                    _items[i].Setup(character);
                }
            }
        }

        /// <summary>
        /// Concrete pooler for the list items, marked Serializable so _pooler can be held as a
        /// serialized field.
        /// </summary>
        [Serializable]
        private class BossProxyPooler : BehaviourPooler<CharacterInstanceUIControllerItem>
        {
            public BossProxyPooler(int initialCount) : base(initialCount)
            {
            }
        }
    }
}
