using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.Missions
{
    /// <summary>
    /// The mission being played, shared between the assets that start and change it.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionSheetReference", menuName = "MetalSlug/Missions/MissionSheetReference")]
    public class MissionSheetReference : Reference<MissionSheet>
    {
    }
}
