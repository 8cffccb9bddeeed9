/*
 * Boss instance for the Jupiter King's third phase, which moves by leaving upward and dropping
 * onto its target. Each MoveTo lifts the boss 10 units and sets its sort order, and the node
 * overload also sets its facing. It then teleports the boss 10 units above the target, snaps the
 * camera there with an offset, and moves it down onto the target. MoveImmediate places the boss
 * without animation, and its graph overload also rebuilds the node cache.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    public class JupiterKingPhase3Instance : BossInstance
    {
        private JupiterKingInstanceView _jkview;
        /// <summary>
        /// Casts the base view and caches the result. While the cast gives null, it is retried on
        /// each read.
        /// </summary>
        public JupiterKingInstanceView JkView => _jkview = _jkview ?? (_view as JupiterKingInstanceView);
        internal JkP3Controller Controller { get; set; }

        public IEnumerator MoveTo(TacticMapGraph graph, Node target, EDirection direction, JkP3Move.SortingOrder sortingOrder, float speed, Vector3 cameraOffset)
        {
            yield return PerformMove(transform.position.AddY(10), speed);

            SetDirection(direction);
            SetSorting(sortingOrder);

            transform.SetPosition(target.ElevatedPosition.AddY(10));
            graph.Flow.Camera.Focus(target.ElevatedPosition + cameraOffset, true);

            yield return PerformMove(graph, target, speed);
        }
        public IEnumerator MoveTo(TacticMapGraph graph, Vector3 target, JkP3Move.SortingOrder sortingOrder, float speed, Vector3 cameraOffset)
        {
            yield return PerformMove(transform.position.AddY(10), speed);

            SetSorting(sortingOrder);

            transform.SetPosition(target.AddY(10));
            graph.Flow.Camera.Focus(target + cameraOffset, true);

            yield return PerformMove(target, speed);
        }
        public void MoveImmediate(Node target, EDirection direction)
        {
            JkView.ResetDirection(direction);
            JkView.SetNode(target, performEndMove: false);
        }
        public void MoveImmediate(Node target, EDirection direction, TacticMapGraph graph)
        {
            MoveImmediate(target, direction);

            // The node cache is cleared, then rebuilt against the graph for the new position.
            ClearNodesCache();
            SetupNodes(graph);
        }

        public void SetSorting(JkP3Move.SortingOrder sortingOrder)
        {
            int layer = SortingLayer.NameToID(sortingOrder.sortingLayer);
            JkView.SetLayerOrder(layer, sortingOrder.sortingOrder);
        }

        /// <summary>
        /// Death reuses the hit animation.
        /// </summary>
        public override IEnumerator PlayDeath() => PlayHit();
    }
}
