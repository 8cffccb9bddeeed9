using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The boss on the map, for the assets that show or follow it.
    /// </summary>
    [CreateAssetMenu(fileName = "BossInstanceReference", menuName = "MetalSlug/TacticMap/BossInstanceReference")]
    public class BossInstanceReference : Reference<BossInstance>
    {
    }
}
