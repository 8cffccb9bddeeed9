using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// A part of a prop standing on a node; the map finds props by their modules.
    /// </summary>
    public abstract class PropModule : MonoBehaviour
    {
    }
}
