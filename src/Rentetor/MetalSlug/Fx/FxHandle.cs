using System;
using System.Collections;
using System.Collections.Generic;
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
            worldPos = position;
            this.sortingLayer = sortingLayer;
            this.sortingOrder = sortingOrder;
        }

        public Vector3 worldPos;
        public string sortingLayer;
        public int sortingOrder;

        public IEnumerator Play() => FxPlayer.Play(this);

        /// <summary>
        /// Starts the effect and ends once it has played the frames.
        /// </summary>
        public IEnumerator PlayAfter(int frames)
        {
            yield return Play();
            for (int frame = 0; frame < frames; frame++)
            {
                yield return null;
            }
        }

        public void Dispose()
        {
        }
    }

    public static class FxPlayer
    {
        private static readonly Dictionary<FxHandle, Characters.OrientedMsAnimation> _animations = new();

        /// <summary>
        /// The effect as an animation a unit's animation player can play; the same one each time.
        /// </summary>
        public static Characters.OrientedMsAnimation GetAnimation(FxHandle handle)
        {
            if (handle == null)
            {
                return null;
            }
            if (!_animations.TryGetValue(handle, out var animation))
            {
                _animations[handle] = animation = new Characters.OrientedMsAnimation(handle.name);
            }
            return animation;
        }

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
