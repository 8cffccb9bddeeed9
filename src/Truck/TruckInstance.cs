/*
 * Truck boss instance that drives its view's looping animation, passing true while moving and
 * false when stopped or turned. It keeps the view's current direction except when SetDirection
 * sets a new one, and plays "Death" in that direction.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.Bosses.Truck
{
    internal class TruckInstance : BossInstance
    {
        /// <summary>
        /// After the view turns, the truck's nodes are cleared and then set up again on the graph.
        /// </summary>
        public void SetDirection(TacticMapGraph graph, EDirection direction)
        {
            _view.BossLoopAnim(false, direction);
            ClearNodes(graph);
            SetupNodes(graph);
        }

        protected override void LoopMove(Node pivotTarget)
        {
            _view.BossLoopAnim(true, _view.CurrentDirection);
        }

        protected override void StopMove()
        {
            _view.BossLoopAnim(false, _view.CurrentDirection);
        }

        public override IEnumerator PlayDeath()
        {
            return _view.PlayAnimRoutine("Death", CurrentDirection);
        }
    }
}
