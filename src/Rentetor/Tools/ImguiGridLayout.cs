/*
 * Lays out one IMGUI button per item in horizontal rows, reading the items once through one
 * enumerator, and reports which button was pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools
{
    public static class ImguiGridLayout
    {
        private const float ButtonWidth = 80;

        /// <summary>
        /// One button per item, as many to a row as the width holds; true, with the item, when one
        /// was pressed.
        /// </summary>
        public static bool ButtonGrid<T, TLabel>(float width, IEnumerable<T> items, Func<T, TLabel> label, out T selected)
        {
            selected = default;
            bool pressed = false;
            // Buttons per row at 80 width each, never below one: a width of 250 gives 3, a width
            // of 50 still gives 1.
            int perRow = Mathf.Max(1, (int)(width / ButtonWidth));
            using var enumerator = items.GetEnumerator();
            bool more = enumerator.MoveNext();
            while (more)
            {
                using (new GUILayout.HorizontalScope())
                {
                    // The enumerator advances after each button, so the last row stops when items
                    // run out; with no items, no row is drawn and false is returned.
                    for (int i = 0; i < perRow && more; i++, more = enumerator.MoveNext())
                    {
                        if (GUILayout.Button(label(enumerator.Current)?.ToString()))
                        {
                            selected = enumerator.Current;
                            pressed = true;
                        }
                    }
                }
            }
            return pressed;
        }
    }
}
