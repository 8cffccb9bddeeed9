using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Path
{
    /// <summary>
    /// Cache of the units' move ranges; the boss context holds it and no boss reads it.
    /// </summary>
    public class UnitsRangeCache : ScriptableObject
    {
    }
}
