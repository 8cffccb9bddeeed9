using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.Tools
{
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
