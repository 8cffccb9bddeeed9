/*
 * Writes narration lines to the Unity console. A Morden line names its speaker, or no one when the
 * speaker is null, and holds the coroutine for the given duration. Margaret lines end at once and
 * name either the party's first unit or a given unit.
 */
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Narration
{
    /// <summary>
    /// Plays the companion's lines: over the first unit of the party, or over a given unit. The
    /// console shows each line.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterNarrationFactory", menuName = "MetalSlug/Narration/CharacterNarrationFactory")]
    public class CharacterNarrationFactory : ScriptableObject
    {
        [SerializeField] private CharacterParty _playerParty;

        public IEnumerator PlayMordenText(CharacterInstance speaker, Rentetor.Tools.Localization.LocalizedStringHandler text, float duration, bool sfx)
        {
            Debug.Log($"Morden ({(speaker != null ? speaker.name : "")}): {text}");
            // WaitForSeconds counts scaled game time, so at a time scale of zero this line holds
            // until time runs again.
            yield return new WaitForSeconds(duration);
        }

        public IEnumerator PlayMargaretFirstUnit(string line, bool audio)
        {
            // An empty party gives an empty name instead of an index error.
            var speaker = _playerParty.AllInstances.Count > 0 ? _playerParty.AllInstances[0].name : "";
            Debug.Log($"Margaret ({speaker}): {line}");
            yield break;
        }

        public IEnumerator PlayMargaretText(CharacterInstance target, string line)
        {
            Debug.Log($"Margaret over {target.name}: {line}");
            yield break;
        }
    }
}
