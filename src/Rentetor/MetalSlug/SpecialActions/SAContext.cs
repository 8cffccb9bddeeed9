using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.SpecialActions
{
    /// <summary>
    /// What a special action runs with: its user, the map and its target.
    /// </summary>
    public class SAContext
    {
        public TacticMapGraph tacticMap;
        public Node targetNode;
        public CharacterInstance characterTarget;

        public void SetUser(CharacterInstance user)
        {
        }
    }
}
