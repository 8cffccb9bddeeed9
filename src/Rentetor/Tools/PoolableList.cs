using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// A pooled list: the handle gives the list back, emptied, when disposed.
    /// </summary>
    public sealed class PoolableList<T> : IDisposable
    {
        private static readonly Stack<PoolableList<T>> _pool = new();

        private List<T> _list = new();
        private bool _free;

        public List<T> List => _list;

        public static PoolableList<T> Pool(out List<T> list)
        {
            var poolable = _pool.Count > 0 ? _pool.Pop() : new PoolableList<T>();
            poolable._free = false;
            list = poolable._list;
            return poolable;
        }

        /// <summary>
        /// A pooled list holding the items.
        /// </summary>
        public static PoolableList<T> Pool(IEnumerable<T> items, out List<T> list)
        {
            var poolable = Pool(out list);
            list.AddRange(items);
            return poolable;
        }

        public void Dispose()
        {
            if (_free)
            {
                return;
            }
            _free = true;
            _list.Clear();
            _pool.Push(this);
        }
    }

    public static class PoolableList
    {
        public static PoolableList<T> Pool<T>(out List<T> list) => PoolableList<T>.Pool(out list);
    }

    /// <summary>
    /// A pooled set: the handle gives the set back, emptied, when disposed.
    /// </summary>
    public sealed class PoolableHashSet<T> : IDisposable
    {
        private static readonly Stack<PoolableHashSet<T>> _pool = new();

        private HashSet<T> _set = new();
        private bool _free;

        public static PoolableHashSet<T> Pool(out HashSet<T> set)
        {
            var poolable = _pool.Count > 0 ? _pool.Pop() : new PoolableHashSet<T>();
            poolable._free = false;
            set = poolable._set;
            return poolable;
        }

        public void Dispose()
        {
            if (_free)
            {
                return;
            }
            _free = true;
            _set.Clear();
            _pool.Push(this);
        }
    }

    public static class PoolableHashSet
    {
        /// <summary>
        /// A pooled set holding the items.
        /// </summary>
        public static PoolableHashSet<T> Pool<T>(IEnumerable<T> items, out HashSet<T> set)
        {
            var poolable = PoolableHashSet<T>.Pool(out set);
            set.UnionWith(items);
            return poolable;
        }
    }

    /// <summary>
    /// A pooled dictionary: the handle gives the dictionary back, emptied, when disposed.
    /// </summary>
    public sealed class PoolableDictionary<TKey, TValue> : IDisposable
    {
        private static readonly Stack<PoolableDictionary<TKey, TValue>> _pool = new();

        private Dictionary<TKey, TValue> _dictionary = new();
        private bool _free;

        public static PoolableDictionary<TKey, TValue> Pool(out Dictionary<TKey, TValue> dictionary)
        {
            var poolable = _pool.Count > 0 ? _pool.Pop() : new PoolableDictionary<TKey, TValue>();
            poolable._free = false;
            dictionary = poolable._dictionary;
            return poolable;
        }

        public void Dispose()
        {
            if (_free)
            {
                return;
            }
            _free = true;
            _dictionary.Clear();
            _pool.Push(this);
        }
    }

    /// <summary>
    /// A pooled slot for a value that a coroutine hands back; disposing it does not free the value.
    /// </summary>
    public sealed class PoolableWrapper<T> : IDisposable
    {
        public T value;

        public static PoolableWrapper<T> Pool() => StaticPooler<PoolableWrapper<T>>.Get();

        public void Dispose()
        {
            value = default;
            StaticPooler<PoolableWrapper<T>>.Release(this);
        }
    }

    /// <summary>
    /// Reuses instances of a class; objects that own a pooled instance release it themselves.
    /// </summary>
    public static class StaticPooler<T> where T : class, new()
    {
        private static readonly Stack<T> _pool = new();

        public static T Get() => _pool.Count > 0 ? _pool.Pop() : new T();

        public static void Release(T item)
        {
            if (!_pool.Contains(item))
            {
                _pool.Push(item);
            }
        }
    }

    /// <summary>
    /// An object a pool hands out: prepared when taken, reset when given back.
    /// </summary>
    public interface IPoolable
    {
        void Prepare();
        void ResetElement();
    }

    /// <summary>
    /// Returned where a using block is expected and there is nothing to free.
    /// </summary>
    public struct SDisposableDummy : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
