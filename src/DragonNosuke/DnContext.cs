/*
 * Boss context for Dragon Nosuke that turns its saved position slots into graph nodes. The saved
 * validPositions array stores NullableNode coordinates, and an empty slot has hasNode false.
 * GetValidPosition resolves one slot. PoolValidPositions resolves every filled slot into a pooled
 * list that the caller must dispose, and GetRandomNextMove picks one of those other than the
 * current node. The camera helpers forward to the controller with its move offset.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;

namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
    internal class DnContext : BossContext<DragonNosukeInstance, DragonNosukeController, DragonNosukeData>
    {
        internal int Turns => flow.Turns;

        public Node GetRandomNextMove()
        {
            using (PoolValidPositions(out List<Node> validPositions))
            {
                // The pooled list is returned when the using block ends, so only the picked node
                // leaves this method.
                return validPositions.RandomExcluding(CurrentNode);
            }
        }

        public IEnumerator Focus() => controller.Focus();
        public IEnumerator FocusMove() => controller.Focus(controller.CameraMoveOffset);

        public FollowScope FollowBossOffset() => FollowBoss(controller.CameraMoveOffset, true);

        /// <summary>
        /// The node of the saved slot (0 north, 1 middle, 2 south), or null for an empty slot.
        /// </summary>
        public Node GetValidPosition(int slot)
        {
            // Slot must be a valid index into the array that Init fills with three entries: north,
            // middle and south.
            NullableNode node = saveableData.validPositions[slot];
            return node.hasNode ? Graph.GetNodeByCoordinates(node.coordinates) : null;
        }

        public PoolableList<Node> PoolValidPositions(out List<Node> validPositions)
        {
            PoolableList<Node> pool = PoolableList<Node>.Pool(out validPositions);

            foreach (NullableNode node in saveableData.validPositions)
            {
                if (node.hasNode)
                {
                    Node n = Graph.GetNodeByCoordinates(node.coordinates);
                    // A slot whose coordinates resolve to no node, or to a node already listed, is
                    // left out.
                    validPositions.AddNotNullNoDuplicate(n);
                }
            }

            return pool;
        }
    }
}
