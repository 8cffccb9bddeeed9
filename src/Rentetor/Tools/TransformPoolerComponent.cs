using System.Collections.Generic;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Pooled transforms, such as the markers on a gauge; Items are the ones in use.
    /// </summary>
    public class TransformPoolerComponent : MonoBehaviour
    {
        [SerializeField] private BehaviourPooler<PoolableTransform> _pooler;

        public List<PoolableTransform> Items { get; } = new();

        public void FreeOrGetCount(int count) => _pooler.FreeOrGetCount(Items, count);
    }
}
