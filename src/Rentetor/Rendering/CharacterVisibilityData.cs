using UnityEngine;

namespace Rentetor.Rendering
{
    /// <summary>
    /// The cells where units show through what stands in front of them. A plain stand-in for that
    /// rendering: the console draws no cells.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterVisibilityData", menuName = "Rentetor/Rendering/CharacterVisibilityData")]
    public class CharacterVisibilityData : ScriptableObject
    {
        /// <summary>
        /// Turns the see-through cells off until the map draws them again.
        /// </summary>
        public void DisableSeeTroughCells()
        {
        }
    }
}
