using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// The screen-wide overlay used to fade in and out of cinematics; here it only keeps its state.
    /// </summary>
    public static class BlackScreen
    {
        public static Color Color { get; private set; } = Color.black;
        public static bool Visible { get; private set; }

        public static void SetColor(Color color) => Color = color;

        public static IEnumerator Fade(bool show = true)
        {
            Visible = show;
            yield break;
        }

        public static void FadeImmediate(bool show) => Visible = show;
    }
}
