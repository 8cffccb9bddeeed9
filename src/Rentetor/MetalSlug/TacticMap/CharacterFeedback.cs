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
            if (text != null && !text.IsEmpty && target != null)
            {
                Debug.Log($"feedback over {target.name}: {text.GetString(args)}");
            }
            yield break;
        }

        public static IEnumerator Feedback(LocalizedStringHandler text, Vector3 position, object[] args = null)
        {
            if (text != null && !text.IsEmpty)
            {
                Debug.Log($"feedback at {position}: {text.GetString(args)}");
            }
            yield break;
        }
    }
}
