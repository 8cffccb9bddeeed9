using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap.Props;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What a save keeps of the Paqar boss: the turns forced past the flow's count, the totem type
    /// in play and the totems standing on the map.
    /// </summary>
    [Serializable]
    public struct PaqarData
    {
        public int turnOffset;
        public bool currentTotemTypeIsCanine;
        public List<PropData> spawnedTotems;

        /// <summary>
        /// Starts a new list, so a save taken before keeps its own totems.
        /// </summary>
        public void ClearTotems() => spawnedTotems = new List<PropData>();

        public void AddTotem(Prop prop)
        {
            spawnedTotems ??= new List<PropData>();
            spawnedTotems.Add(new PropData(prop));
        }
    }
}
