using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Pooled copies of a prefab under a parent: the items in use are active, the freed ones are
    /// kept inactive for reuse.
    /// </summary>
    [Serializable]
    public class BehaviourPooler<T> where T : Component
    {
        [SerializeField] private T _prefab;
        [SerializeField] private Transform _parent;

        private List<T> _free;
        private int _initialCount;

        public BehaviourPooler(int initialCount)
        {
            _initialCount = initialCount;
        }

        /// <summary>
        /// Makes the list hold count items: extra ones are freed from its end, missing ones are
        /// taken from the free items or made.
        /// </summary>
        public void FreeOrGetCount(List<T> items, int count)
        {
            _free ??= new List<T>(_initialCount);
            while (items.Count > count)
            {
                T item = items[items.Count - 1];
                items.RemoveAt(items.Count - 1);
                item.gameObject.SetActive(false);
                _free.Add(item);
            }
            while (items.Count < count)
            {
                T item;
                if (_free.Count > 0)
                {
                    item = _free[_free.Count - 1];
                    _free.RemoveAt(_free.Count - 1);
                }
                else
                {
                    item = UnityEngine.Object.Instantiate(_prefab, _parent);
                }
                item.gameObject.SetActive(true);
                items.Add(item);
            }
        }
    }
}
