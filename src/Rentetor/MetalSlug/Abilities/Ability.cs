using UnityEngine;

namespace Rentetor.MetalSlug.Abilities
{
    /// <summary>
    /// Something a unit or boss can do or is, which rules may ask about.
    /// </summary>
    [CreateAssetMenu(fileName = "Ability", menuName = "MetalSlug/Ability")]
    public class Ability : ScriptableObject
    {
    }
}
