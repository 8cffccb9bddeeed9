using UnityEngine;

namespace Rentetor.MetalSlug.Characteristics
{
    /// <summary>
    /// Modifiers kept as an asset, for the rules that hand them out.
    /// </summary>
    [CreateAssetMenu(fileName = "ModifiersSheet", menuName = "MetalSlug/ModifiersSheet")]
    public class ModifiersSheet : ScriptableObject
    {
        [SerializeField] private Modifiers _modifiers = new();

        public Modifiers GetModifiers => _modifiers;
    }
}
