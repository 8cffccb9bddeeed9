using System;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What a save keeps of the AllenONeil fight: nothing beyond the boss's own data.
    /// </summary>
    [Serializable]
    public struct AllenONeilData
    {
    }
}
