using System.Collections;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Something that stands on a node of the map and can be slid to another: a unit or a boss.
    /// </summary>
    public interface IEntity
    {
        Node CurrentNode { get; }

        IEnumerator LerpTo(Node node, float duration);
    }
}
