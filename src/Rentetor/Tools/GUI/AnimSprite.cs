using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// A sprite animation of the interface; animations are named placeholders, so restarting it
    /// only counts the restarts.
    /// </summary>
    public class AnimSprite : MonoBehaviour
    {
        public int Restarts { get; private set; }

        public void ResetAnim() => Restarts++;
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
