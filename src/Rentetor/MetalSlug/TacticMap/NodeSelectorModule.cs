using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A rule of a fight on how the cursor picks nodes.
    /// </summary>
    public abstract class NodeSelectorModule : ScriptableObject
    {
        public virtual void ComputeHoveredNodes(NodeSelectorContext context)
        {
        }

        public virtual int ModifyElevation(NodeSelectorContext context, int elevation) => elevation;
    }
}
