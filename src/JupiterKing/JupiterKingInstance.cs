/*
 * Phase 1 boss instance that adds move animations, a hit blink and a death recoil to the base
 * boss. MoveTo wraps the base move between a moveBegin and a moveStop animation, naming the loop
 * after the direction to the target. PlayDeath starts the hit routine alongside a one-time slide
 * by _deathRecoil. PlayRecoil plays that death, then snaps the boss back to where it started and
 * clears the recoil flag.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;
using static Rentetor.MetalSlug.Pathfinding.NodeExtensions;
using static Rentetor.Tools.GameObjectExtension;
using static Rentetor.Tools.MonoBehaviourExtensions;
using static Rentetor.Tools.TransformExtensions;
using static Rentetor.Tools.Extensions.ExtensionsEnumerator;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    public class JupiterKingInstance : BossInstance
    {
        private JupiterKingInstanceView _jkview;

        /// <summary>
        /// The cast is cached on first use; if _view is not a JupiterKingInstanceView it is null
        /// and is retried on each access.
        /// </summary>
        public JupiterKingInstanceView JkView => _jkview ?? (_jkview = _view as JupiterKingInstanceView);

        [SerializeField] private Vector3 _deathRecoil = new Vector3(0.4f, 0.4f);
        [SerializeField] private float _recoilDuration = 0.3f;
        private bool Recoiled { get; set; }

        public IEnumerator MoveTo(TacticMapGraph graph, Node target, float speed)
        {
            EDirection localDirection = CurrentNode.DirectionToNotAligned(target);
            // The animation name is "move" followed by the direction enum's name.
            string animation = "move" + localDirection;
            yield return JkView.BossPlay("moveBegin", animation);
            yield return base.PerformMove(graph, target, speed);
            yield return JkView.BossPlay("moveStop", "idle");
        }

        public override IEnumerator PlayHit()
        {
            JkView.Freeze();
            yield return JkView.HitBlink(0.3f);
            JkView.Resume();
            JkView.BossLoopAnim("idle");
        }

        public override IEnumerator PlayDeath()
        {
            WaitForRentetorCoroutine hit = CoroutineHelper.StartCoroutine(PlayHit());
            // Recoiled stops a second death from pushing the boss further until PlayRecoil resets
            // it.
            if (!Recoiled)
            {
                Recoiled = true;
                Vector3 recoilPosition = transform.position + _deathRecoil;
                yield return transform.LerpPosition(_recoilDuration, recoilPosition);
            }
            yield return hit;
        }

        private void PlayRecoil()
        {
            Vector3 basePosition = transform.position;
            CoroutineHelper.StartCoroutine(PlayDeath().Append(() =>
            {
                // Restores the position captured before the recoil and clears the flag, so the
                // next death recoils again.
                transform.position = basePosition;
                Recoiled = false;
            }));
        }
    }
}
