using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// An item of a list of units in the HUD: it shows one unit.
    /// </summary>
    public class CharacterInstanceUIControllerItem : MonoBehaviour
    {
        public CharacterInstance Character { get; private set; }

        public void Setup(CharacterInstance character) => Character = character;
    }
}
