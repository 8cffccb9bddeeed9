/*
 * Sets a renderer's alpha alone; the color is a struct, so it is copied, edited and assigned back.
 */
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
    }
}
