using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// Settings of the prop modules; the bosses hand it on and never read it.
    /// </summary>
    public class PropModuleConfigTable : ScriptableObject
    {
    }
}
