using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// A part of a prop standing on a node; the map finds props by their modules.
    /// </summary>
    public abstract class PropModule : MonoBehaviour
    {
    }

    /// <summary>
    /// A hole in the floor: nothing stands on it and attacks leave it out.
    /// </summary>
    public class Hole : PropModule
    {
    }

    /// <summary>
    /// A prop that attacks can break; bosses avoid wasting hits on it.
    /// </summary>
    public class Destructible : PropModule
    {
        /// <summary>
        /// The nodes the prop stands on, set by the map.
        /// </summary>
        internal System.Collections.Generic.List<Pathfinding.Node> Nodes { get; } = new();

        public Tools.PoolableList<Pathfinding.Node> PoolNodes(out System.Collections.Generic.List<Pathfinding.Node> nodes)
            => Tools.ListExtensions.Pool(Nodes, out nodes);
    }

    /// <summary>
    /// A prop that blocks the way.
    /// </summary>
    public class Obstacle : PropModule
    {
    }

    /// <summary>
    /// Settings of the prop modules; the bosses hand it on and never read it.
    /// </summary>
    public class PropModuleConfigTable : ScriptableObject
    {
    }

    /// <summary>
    /// A prop that splits death rays: the nodes it covers from its origin are hit too.
    /// </summary>
    public class DeathRaySplitter : PropModule
    {
        [SerializeField] private List<Vector2Int> _covered = new();

        public Node Origin { get; internal set; }
        internal TacticMapGraph Graph { get; set; }

        /// <summary>
        /// The nodes at the covered offsets from the origin that are on the map.
        /// </summary>
        public PoolableList<Node> PoolCoveredNodes(ref List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var offset in _covered)
            {
                var cell = Origin.Cell + offset;
                var node = Graph?.GetNode(new Vector3Int(cell.x, cell.y, 0));
                if (node != null)
                {
                    nodes.Add(node);
                }
            }
            return poolable;
        }
    }
}
