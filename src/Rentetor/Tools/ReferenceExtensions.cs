using Rentetor.Tools.References;

namespace Rentetor.Tools
{
    /// <summary>
    /// Extensions on references.
    /// </summary>
    public static class ReferenceExtensions
    {
        /// <summary>
        /// The object set in the reference; null when the reference or its object is missing.
        /// </summary>
        public static T SafeGetObject<T>(this Reference<T> reference) where T : class
            => reference != null ? reference.Object : null;
    }
}
