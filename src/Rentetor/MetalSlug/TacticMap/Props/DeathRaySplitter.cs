using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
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
