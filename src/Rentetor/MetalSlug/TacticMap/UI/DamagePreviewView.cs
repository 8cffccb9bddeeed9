using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// Places bars on the boss's HP gauge.
    /// </summary>
    public static class DamagePreviewView
    {
        /// <summary>
        /// Spans the bar over [start, end] of the gauge [min, max]: its position is where start
        /// falls on the gauge (0 to 1) and its width the share from start to end.
        /// </summary>
        public static void DrawBar(RectTransform bar, int min, int max, int start, int end)
        {
            float range = Mathf.Max(1, max - min);
            bar.anchoredPosition = new Vector2((start - min) / range, 0);
            bar.sizeDelta = new Vector2((end - start) / range, bar.sizeDelta.y);
        }
    }
}
