using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>
    /// The delayed hits announced on the map, shown as warnings until they are dealt or cleared.
    /// </summary>
    [CreateAssetMenu(fileName = "DelayedHitsListValue", menuName = "MetalSlug/Attack/DelayedHitsListValue")]
    public class DelayedHitsListValue : ScriptableObject
    {
        private readonly List<DelayedHit> _hits = new();
        private Action _onUpdate;

        public List<DelayedHit> Hits => _hits;

        /// <summary>
        /// Called back each time hits are announced or cleared.
        /// </summary>
        public void RegisterUpdateCallback(Action callback, bool register) => EntityExtensions.RegisterCallback(ref _onUpdate, callback, register);

        public void Add(DelayedHit hit) => _hits.Add(hit);

        public IEnumerator AnnounceDelayedHit(DelayedHit hit)
        {
            _hits.Add(hit);
            _onUpdate?.Invoke();
            yield break;
        }

        public IEnumerator AnnounceDelayedHits(List<DelayedHit> hits)
        {
            _hits.AddRange(hits);
            _onUpdate?.Invoke();
            yield break;
        }

        /// <summary>
        /// Takes off and frees the hit.
        /// </summary>
        public void Remove(DelayedHit hit)
        {
            if (_hits.Remove(hit))
            {
                hit.Dispose();
            }
            _onUpdate?.Invoke();
        }

        /// <summary>
        /// The hits the user announced, in announce order.
        /// </summary>
        public PoolableList<DelayedHit> PoolHits(CharacterInstance user, out List<DelayedHit> hits)
        {
            var poolable = PoolableList<DelayedHit>.Pool(out hits);
            hits.AddRange(_hits.FindAll(hit => hit.User == user));
            return poolable;
        }

        /// <summary>
        /// Every node that one of the announced hits covers, once.
        /// </summary>
        public PoolableList<Node> PoolMergedAoe(ref List<Node> nodes) => _hits.PoolMergedAoe(out nodes);

        /// <summary>
        /// Takes off and frees every hit.
        /// </summary>
        public void ClearAll()
        {
            foreach (var hit in _hits)
            {
                hit.Dispose();
            }
            _hits.Clear();
            _onUpdate?.Invoke();
        }

        /// <summary>
        /// Takes off and frees the user's hits, only those of the weapon when one is given.
        /// </summary>
        public void ClearHits(CharacterInstance user, WeaponSheet weapon = null)
        {
            for (int i = _hits.Count - 1; i >= 0; i--)
            {
                var hit = _hits[i];
                if (hit.User == user && (weapon == null || hit.weaponSheet == weapon))
                {
                    _hits.RemoveAt(i);
                    hit.Dispose();
                }
            }
            _onUpdate?.Invoke();
        }
    }
}
