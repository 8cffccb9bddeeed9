using System;
using UnityEngine;

namespace Values
{
    /// <summary>
    /// A value set on the asset that holds the field; the typed references below read it as the
    /// plain value.
    /// </summary>
    [Serializable]
    public abstract class ValueRef<T>
    {
        [SerializeField] private T _value;

        protected ValueRef()
        {
        }

        protected ValueRef(T value)
        {
            _value = value;
        }

        public T Value => _value;
    }

    public static class ValueRefExtensions
    {
        /// <summary>
        /// The value, or the type's default when there is no reference.
        /// </summary>
        public static T SafeGetOrDefault<T>(this ValueRef<T> reference) => reference != null ? reference.Value : default;
    }
}
