/*
 * Maps keys to values through a serialized list of pairs and a lookup dictionary built from that
 * list on first read. Adding, replacing or removing edits the list and drops the lookup, so the
 * next read rebuilds it. Null keys are left out of the lookup and refused by reads and writes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools
{
    [Serializable]
    public class Pair<TKey, TValue>
    {
        public TKey key;
        public TValue value;
    }

    /// <summary>
    /// A dictionary that serializes as a list of pairs; the lookup is built from the pairs on first
    /// use.
    /// </summary>
    [Serializable]
    public class SerializedDictionary<TKey, TValue, TPair> where TPair : Pair<TKey, TValue>, new()
    {
        [SerializeField] private List<TPair> _pairs = new();

        private Dictionary<TKey, TValue> _lookup;

        private Dictionary<TKey, TValue> Lookup
        {
            get
            {
                if (_lookup == null)
                {
                    _lookup = new Dictionary<TKey, TValue>();
                    foreach (var pair in _pairs)
                    {
                        if (pair.key != null)
                        {
                            // When two pairs share a key, the later pair's value wins, so pairs
                            // (a,1) then (a,2) read back as 2.
                            _lookup[pair.key] = pair.value;
                        }
                    }
                }
                return _lookup;
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            // A dictionary lookup throws on a null key, so a null key answers false with the
            // default value instead.
            if (key == null)
            {
                value = default;
                return false;
            }
            return Lookup.TryGetValue(key, out value);
        }

        public void SafeAddOrReplace(TKey key, TValue value)
        {
            if (key == null)
            {
                return;
            }
            var pair = _pairs.Find(p => Equals(p.key, key));
            if (pair == null)
            {
                _pairs.Add(pair = new TPair { key = key });
            }
            pair.value = value;
            // Clearing the lookup makes the next read rebuild it from the edited pairs; without
            // this, reads would keep returning the old values.
            _lookup = null;
        }

        public void SafeRemove(TKey key)
        {
            _pairs.RemoveAll(p => Equals(p.key, key));
            _lookup = null;
        }
    }

    /// <summary>
    /// A dictionary the inspector edits as a list of key and value pairs.
    /// </summary>
    [Serializable]
    public class SerializedDictionary<TKey, TValue> : SerializedDictionary<TKey, TValue, Pair<TKey, TValue>>
    {
    }
}
