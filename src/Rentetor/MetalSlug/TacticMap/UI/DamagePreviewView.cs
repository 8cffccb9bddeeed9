using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// Draws bars on a health gauge.
    /// </summary>
    public static class DamagePreviewView
    {
        /// <summary>
        /// Anchors the bar across the gauge from the value from to the value to, the gauge going
        /// from min to max; from equal to to draws a marker at that value.
        /// </summary>
        public static void DrawBar(RectTransform bar, int min, int max, int from, int to)
        {
            bar.anchorMin = new Vector2(Mathf.InverseLerp(min, max, from), bar.anchorMin.y);
            bar.anchorMax = new Vector2(Mathf.InverseLerp(min, max, to), bar.anchorMax.y);
        }
    }
}
