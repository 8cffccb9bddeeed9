using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What a save keeps of the totem boss: the spawn points it jumped from and where it will land.
    /// </summary>
    [Serializable]
    public struct MayaTotemData
    {
        public List<NullableNode> jumpHistory;
        public NullableNode jumpNode;
    }
}
