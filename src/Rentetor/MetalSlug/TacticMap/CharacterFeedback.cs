/*
 * Logs floating-text feedback to the console, either over a unit or at a map position; each
 * routine skips a text with no key, and the unit form also skips a null target, before formatting
 * the key and ending without waiting a frame.
 */
using System.Collections;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Floating text over a unit or a place of the map. The console shows each text.
    /// </summary>
    public static class CharacterFeedback
    {
        public static IEnumerator Feedback(LocalizedStringHandler text, CharacterInstance target, object[] args = null)
        {
            if (!string.IsNullOrEmpty(text?.key) && target != null)
            {
                Debug.Log($"feedback over {target.name}: {Format(text, args)}");
            }
            // The routine ends on its first step, so a caller yielding it waits no frame.
            yield break;
        }

        public static IEnumerator Feedback(LocalizedStringHandler text, Vector3 position, object[] args = null)
        {
            if (!string.IsNullOrEmpty(text?.key))
            {
                Debug.Log($"feedback at {position}: {Format(text, args)}");
            }
            yield break;
        }

        /// <summary>
        /// With no arguments the key is logged as is, so its braces are not parsed; with them, key
        /// "{0} hits" and args {5} give "5 hits".
        /// </summary>
        private static string Format(LocalizedStringHandler text, object[] args) => args == null || args.Length == 0 ? text.key : string.Format(text.key, args);
    }
}
