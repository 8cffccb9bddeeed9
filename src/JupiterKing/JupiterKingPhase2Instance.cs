/*
 * Moves the second-phase Jupiter King along the tactic map with matching animations. MoveTo picks
 * a Left or Right animation set, plays the begin clip into its loop, runs the shared move, and
 * then plays the end clip followed by idle.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
	public class JupiterKingPhase2Instance : BossInstance
	{
		private JupiterKingInstanceView _jkview;
		/// <summary>
		/// Casts the view on first access and keeps it. If _view is not a JupiterKingInstanceView,
		/// this stays null and the cast is tried again on every access.
		/// </summary>
		public JupiterKingInstanceView JkView => _jkview ??= _view as JupiterKingInstanceView;

		public IEnumerator MoveTo(TacticMapGraph graph, Node target, float speed)
		{
			EDirection direction = CurrentNode.DirectionToNotAligned(target);
			string orientation = GetOrientation(direction);
			string transitionAnimation = "move" + orientation + "Begin";
			string loopAnimation = "move" + orientation + "Loop";
			string endAnimation = "move" + orientation + "End";
			yield return JkView.BossPlay(transitionAnimation, loopAnimation);
			yield return PerformMove(graph, target, speed);
			yield return JkView.BossPlay(endAnimation, "idle");
		}

		/// <summary>
		/// Any other direction picks a side at random. The int overload of Random.Range excludes
		/// its maximum, so it returns 0 or 1.
		/// </summary>
		public string GetOrientation(EDirection direction) => direction switch
		{
			EDirection.Left => "Left",
			EDirection.Right => "Right",
			_=> Random.Range(0,2) != 0 ? "Right" : "Left"
		};

		public override IEnumerator PlayDeath()
		{
			// Death reuses the hit sequence.
			return PlayHit();
		}
	}
}
