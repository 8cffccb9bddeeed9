using System.Collections.Generic;
using DTTools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// A pool of interface items made from a prefab under this transform; the first items are the
    /// ones in use.
    /// </summary>
    public class TransformPoolerComponent : MonoBehaviour
    {
        [SerializeField] private PoolableTransform _prefab;

        private readonly List<PoolableTransform> _items = new();

        public List<PoolableTransform> Items => _items;
        public int Count { get; private set; }

        /// <summary>
        /// Makes the first count items active and hides the rest, making items as needed.
        /// </summary>
        public void FreeOrGetCount(int count)
        {
            while (_items.Count < count)
            {
                _items.Add(Instantiate(_prefab, transform));
            }
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].gameObject.SetActive(i < count);
            }
            Count = count;
        }
    }
}
