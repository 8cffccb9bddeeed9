using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Path
{
    /// <summary>
    /// Builds paths for the units; the boss context holds it and no boss reads it.
    /// </summary>
    public class PathFactory : ScriptableObject
    {
    }
}
