using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// Draws on the boss's health gauge.
    /// </summary>
    public static class DamagePreviewView
    {
        /// <summary>
        /// Places the bar over the gauge from one value to another: x is where it starts and the
        /// width how far it goes, both in hundredths of the gauge.
        /// </summary>
        public static void DrawBar(RectTransform bar, int min, int max, int from, int to)
        {
            float range = Mathf.Max(1, max - min);
            bar.anchoredPosition3D += new Vector3((from - min) * 100f / range, 0, 0);
            bar.sizeDelta = new Vector2((to - from) * 100f / range, bar.sizeDelta.y);
        }
    }
}
