using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    /// <summary>
    /// A companion line a boss's data names for one of its moves.
    /// </summary>
    [CreateAssetMenu(fileName = "BossMargaretLine", menuName = "MetalSlug/Bosses/BossMargaretLine")]
    public class BossMargaretLine : BossMargaretReaction
    {
    }
}
