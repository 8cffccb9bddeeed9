using UnityEngine;

namespace Rentetor.Tools.References
{
    /// <summary>
    /// An asset through which code reaches an object of the scene that registers itself in it.
    /// </summary>
    public abstract class Reference<T> : ScriptableObject where T : Object
    {
        internal T Value { get; set; }
    }

    public static class ReferenceExtensions
    {
        /// <summary>
        /// The registered object; null when the reference or its object is missing.
        /// </summary>
        public static T SafeGetObject<T>(this Reference<T> reference) where T : Object
            => reference != null ? reference.Value : null;

        public static void SafeSetObject<T>(this Reference<T> reference, T value) where T : Object
        {
            if (reference != null)
            {
                reference.Value = value;
            }
        }
    }
}
