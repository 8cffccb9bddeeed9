using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// A sprite animation of the interface; animations are named placeholders, so restarting it
    /// does nothing.
    /// </summary>
    public class AnimSprite : MonoBehaviour
    {
        public void ResetAnim()
        {
        }
    }

    public static class BossInstanceUiExtensions
    {
        /// <summary>
        /// Tells the boss's interface that its state changed.
        /// </summary>
        public static void TryCallUpdateCallbackOrDelay(this BossInstance boss)
        {
            if (boss.IsNotNull())
            {
                boss.CallUpdateCallback();
            }
        }
    }
}
