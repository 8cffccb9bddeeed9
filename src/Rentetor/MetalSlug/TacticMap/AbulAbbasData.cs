using System;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What a save keeps of the AbulAbbas fight: the turns forced from the debug panel, which shift
    /// his turn plan, and the bonus he prepared last.
    /// </summary>
    [Serializable]
    public struct AbulAbbasData
    {
        public int turnOffset;
        public string latestBonus;
    }
}
