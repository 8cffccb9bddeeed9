using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Damage
{
    /// <summary>
    /// A rule of a fight about reviving units.
    /// </summary>
    public abstract class CanReviveBaseComputer : ScriptableObject
    {
        internal bool Allows(CharacterInstance unit) => CanRevive(unit);

        protected abstract bool CanRevive(CharacterInstance unit);
    }
}
