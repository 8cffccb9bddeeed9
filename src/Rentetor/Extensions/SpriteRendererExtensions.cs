using System.Collections;
using UnityEngine;

namespace Rentetor.Extensions
{
    public static class SpriteRendererExtensions
    {
        public static void SetAlpha(this SpriteRenderer renderer, float alpha)
        {
            var color = renderer.color;
            color.a = alpha;
            renderer.color = color;
        }

        /// <summary>
        /// Fades the renderer to the alpha over the duration.
        /// </summary>
        public static IEnumerator LerpAlpha(this SpriteRenderer renderer, float alpha, float duration)
        {
            float start = renderer.color.a;
            for (float time = 0; time < duration; time += Time.deltaTime)
            {
                renderer.SetAlpha(Mathf.Lerp(start, alpha, time / duration));
                yield return null;
            }
            renderer.SetAlpha(alpha);
        }
    }
}
