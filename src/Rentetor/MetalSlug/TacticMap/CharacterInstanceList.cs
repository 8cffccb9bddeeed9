/*
 * Keeps units in a list held by an asset; Add appends with no null or duplicate check, and
 * Contains finds a unit by equality.
 */
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A list of units kept in an asset.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterInstanceList", menuName = "MetalSlug/TacticMap/CharacterInstanceList")]
    public class CharacterInstanceList : ScriptableObject
    {
        /// <summary>
        /// Unity does not serialize readonly fields, so this list is not saved with the asset.
        /// </summary>
        private readonly System.Collections.Generic.List<CharacterInstance> _units = new();

        public void Add(CharacterInstance unit) => _units.Add(unit);

        public bool Contains(CharacterInstance unit) => _units.Contains(unit);
    }
}
