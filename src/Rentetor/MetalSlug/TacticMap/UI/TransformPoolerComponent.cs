using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// Keeps a pool of copies of an item under its transform and shows as many as asked.
    /// </summary>
    public class TransformPoolerComponent : MonoBehaviour
    {
        [SerializeField] private RectTransform _item;

        private readonly List<RectTransform> _items = new();

        public List<RectTransform> Items => _items;

        /// <summary>
        /// Makes the pool hold exactly count active items, and returns that count.
        /// </summary>
        public int FreeOrGetCount(int count)
        {
            while (_items.Count > count)
            {
                var last = _items[_items.Count - 1];
                _items.RemoveAt(_items.Count - 1);
                Destroy(last.gameObject);
            }
            while (_items.Count < count)
            {
                _items.Add(Instantiate(_item, transform));
            }
            return _items.Count;
        }
    }
}
