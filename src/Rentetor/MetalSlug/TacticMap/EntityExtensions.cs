using System;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Extensions on the entities of the map.
    /// </summary>
    public static class EntityExtensions
    {
        /// <summary>
        /// Adds the callback to the update callbacks, or takes it off when register is false.
        /// </summary>
        internal static void RegisterCallback(ref Action callbacks, Action callback, bool register)
        {
            if (register)
            {
                callbacks += callback;
            }
            else
            {
                callbacks -= callback;
            }
        }
    }
}
