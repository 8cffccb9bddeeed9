using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.Fx
{
    /// <summary>
    /// An effect asset. Effects are named placeholders here: they play as done at once.
    /// </summary>
    [CreateAssetMenu(fileName = "FxHandle", menuName = "MetalSlug/Fx/FxHandle")]
    public class FxHandle : ScriptableObject
    {
        /// <summary>
        /// Where and how to play the effect.
        /// </summary>
        public FxConfig Get(Vector3 position, bool flip = false, int sortingOrder = 0, string sortingLayer = null, Transform parent = null,
            int layer = 0, Vector3 offset = default, int delay = 0)
            => new(this, position + offset, sortingLayer, sortingOrder);

        public FxConfig Get(Vector3 position, bool flip, int order = 0, string layer = null)
            => new(this, position, layer, order);
    }

    public class FxConfig : IDisposable
    {
        public FxConfig(FxHandle handle, Vector3 position, string sortingLayer, int sortingOrder)
        {
            Handle = handle;
            Position = position;
            SortingLayer = sortingLayer;
            SortingOrder = sortingOrder;
            worldPos = position;
            this.sortingLayer = sortingLayer;
            this.sortingOrder = sortingOrder;
        }

        public FxHandle Handle { get; }
        public Vector3 Position { get; }
        public string SortingLayer { get; }
        public int SortingOrder { get; }

        public Vector3 worldPos;
        public string sortingLayer;
        public int sortingOrder;

        public IEnumerator Play() => FxPlayer.Play(this);

        public void Dispose()
        {
        }
    }

    public static class FxPlayer
    {
        public static IEnumerator PlayParallel(List<FxConfig> configs)
        {
            foreach (var config in configs)
            {
                yield return Play(config);
            }
        }

        public static IEnumerator Play(FxConfig config)
        {
            config?.Dispose();
            yield break;
        }
    }
}
