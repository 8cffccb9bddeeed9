using System;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
    /// <summary>
    /// What a save keeps of the DragonNosuke fight: the three spots the boss moves between and the
    /// two attacks picked for the cycle.
    /// </summary>
    [Serializable]
    public struct DragonNosukeData
    {
        public NullableNode[] validPositions;
        public string weapon1;
        public string weapon2;
    }
}
