using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// The screen-wide overlay used to fade in and out of cinematics; here it draws nothing.
    /// </summary>
    public static class BlackScreen
    {
        public static void SetColor(Color color)
        {
        }

        public static IEnumerator Fade(bool show = true)
        {
            yield break;
        }

        public static void FadeImmediate(bool show)
        {
        }
    }
}
