using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    /// <summary>
    /// Node selector for the boss map: hovering any boss node in the first revealed room is
    /// redirected to a single boss node matching the selected unit's elevation, and elevation gets
    /// a fixed offset while the boss exists.
    /// </summary>
    public class BigShieeNodeSelectorModule : NodeSelectorModule
    {
        [SerializeField] private BossSheet _bigShiee;
        
        [SerializeField] private int _elevationOffset;

        /// <summary>
        /// Runs only when something is hovered and the boss is on the graph; otherwise hovered
        /// nodes are left untouched.
        /// </summary>
        public override void ComputeHoveredNodes(NodeSelectorContext context)
        {
            // if there is no hover node or no boss, nothing to do
            if (context.hoveredNodes.IsNullOrEmpty()
                || !context.graph.TryGetBoss(_bigShiee, out var bigShiee))
            {
                return;
            }

            // get the first room (which is always revealed)
            // and fetch all of its nodes for a quick baseline
            using (context.graph.RevealedRoomsContext.RevealedRooms[0].PoolNodes(out var room))
            {
                // pool bs nodes for quick sweep
                using (bigShiee.PoolNodesHash(context.graph, out var bsNodes))
                {
                    // fetch the currently hovered node
                    var hovered = context.hoveredNodes.SafeGet(context.currentIndex);

                    // clean context and maybe modify hovered node
                    CleanContext(context, room, bsNodes);

                    // check if the currently hovered node is within the room
                    if (!room.Contains(hovered))
                    {
                        // Hover outside the first room keeps its nodes but strips any first-room
                        // nodes from the selection.
                        context.hoveredNodes.RemoveRange(room);
                        return;
                    }

                    // now get the new hovered node
                    var newHovered = GetNode(context, bsNodes, hovered);

                    // update hovered node
                    Replace(context, hovered, newHovered);

                    // finally clean hovered nodes
                    context.hoveredNodes.RemoveRange(room);
                }
            }
        }

        /// <summary>
        /// The offset is added only while the boss is present, so elevation reverts once it is
        /// gone.
        /// </summary>
        public override int ModifyElevation(NodeSelectorContext context, int elevation)
        {
            // if there is not boss, don't modify elevation
            if (!context.graph.TryGetBoss(_bigShiee, out var bigShiee))
            {
                return elevation;
            }

            // else modify elevation
            return elevation + _elevationOffset;
        }


        /// <summary>
        /// Collects the first-room nodes that belong to the boss into a separate pooled list, so
        /// hoveredNodes is not changed while the room list is being walked.
        /// </summary>
        private void CleanContext(NodeSelectorContext context, List<Node> room, HashSet<Node> bsNodes)
        {
            using (PoolableList<Node>.Pool(out var forRemove))
            {
                // first build a list of nodes to remove
                foreach (var node in room)
                {
                    if (bsNodes.Contains(node))
                    {
                        forRemove.Add(node);
                    }
                }

                // then remove
                context.hoveredNodes.RemoveRange(forRemove);
            }
        }

        
        /// <summary>
        /// Picks the boss node stacked under the hovered position at the selected unit's height,
        /// defaulting to height 2 when no unit or node is selected; e.g. a unit at z 3 looks for
        /// the node at (0, 0, 3).
        /// </summary>
        private Node GetNode(NodeSelectorContext context, HashSet<Node> bsNodes, Node hovered)
        {
            // fetch current node elevation
            var elevation = 2;
            if (context.selectedUnit.IsNotNull() && context.selectedUnit.CurrentNode != null)
            {
                elevation = context.selectedUnit.CurrentNode.z;
            }
            var nodeToFind = new Vector3Int(0, 0, elevation);
            
            using (bsNodes.PoolNodesAtPosition(hovered, out var positionMatches))
            {
                using (positionMatches.PoolNodesAt(SnapAxis.Z, nodeToFind, out var zAxisMatches))
                {
                    // candidate success: 0-0-elevation node
                    if (!zAxisMatches.IsNullOrEmpty())
                    {
                        // Several nodes may share that height; the first one wins.
                        return zAxisMatches[0];
                    }
                    
                    // candidate fallback: first match
                    return positionMatches.SafeGet(0);
                }
            }
        }

        /// <summary>
        /// context.hovered is always set, even to null, before the list is touched.
        /// </summary>
        private void Replace(NodeSelectorContext context, Node hovered, Node newHovered)
        {
            context.hovered = newHovered;
            if (newHovered == null)
            {
                return;
            }
            if (context.hoveredNodes.IsNullOrEmpty())
            {
                context.hoveredNodes.AddNotNullNoDuplicate(newHovered);
            }
            else
            {
                // If the old hovered node is no longer listed, slot 0 takes the replacement so the
                // list never grows here.
                var index = context.hoveredNodes.IndexOf(hovered);
                if (index < 0)
                {
                    // if not found, replace the first node
                    index = 0;
                }
                context.hoveredNodes[index] = newHovered;
            }
        }
    }
}
