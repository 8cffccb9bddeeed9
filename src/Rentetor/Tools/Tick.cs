using UnityEngine;

namespace Rentetor.Tools
{
    public static class Tick
    {
        /// <summary>
        /// The seconds one frame lasts.
        /// </summary>
        public static float FrameDuration => Time.unscaledDeltaTime;

        /// <summary>
        /// The frame count of the player loop.
        /// </summary>
        public static int CurrentFrame => Time.frameCount;

        public static System.Collections.IEnumerator WaitForFrames(this int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Pauses the game's tick, as while an announcement plays over the fight; the player loop
        /// here has no tick to pause.
        /// </summary>
        public static void Pause(bool pause)
        {
        }

    }
}
