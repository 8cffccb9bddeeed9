using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The unit that stands for a boss when it uses weapons: it is in no party and is moved to where
    /// the boss attacks from.
    /// </summary>
    public class DummyCharacterInstance : CharacterInstance
    {
        /// <summary>
        /// Turns the dummy the way the boss faces, so its attacks are laid that way.
        /// </summary>
        public void BossSetDirection(EDirection direction) => SetDirection(direction);
    }
}
