/*
 * Boss view that scripts its arrival, its exit from the map and its running on and off as
 * coroutines. These combine position lerps, animations, camera focus and audio. The intro runs a
 * shadow fade and the arrival animation in parallel. It then pauses Tick and the intro sound while
 * the boss announcement plays, and waits for both parallel routines at the end. Reveal is
 * overridden to do nothing, so the boss only becomes visible through BossReveal. Die starts the
 * base death routine without waiting for it.
 */
using System.Collections;
using DG.Tweening;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.Annoncement;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.References;
using UnityEngine;

using EDirection = Rentetor.MetalSlug.Pathfinding.EDirection;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
    internal class AbulAbbasCharacterInstanceView : CharacterInstanceView
    {
        #region FIELDS
        [SerializeField] private BossAnnoncementsReference _annoncementReference;
        [SerializeField] private string _introArrival;
        [SerializeField] private int _playIntroAnnoncementAtFrame;
        [SerializeField] private int _playIntroAfterFrameCount;
        [SerializeField] private FxHandle _onTouchGroundFx;
        [SerializeField] private Vector3 _introCameraFocusOffset;
        [SerializeField] private int _shadowAnimationDuration;
        [SerializeField] private AnimationCurve _shadowAlphaIntro;

        /// <summary>
        /// Run in, run out and leave-map all move the boss over this duration.
        /// </summary>
        [SerializeField] private float _runAwayDuration = 2f;
        /// <summary>
        /// This is used as a distance, not a rate. Each move targets a point this many world units
        /// along the normalized map direction, so with the defaults the boss covers 2.16 units in a
        /// duration of 2.
        /// </summary>
        [SerializeField] private float _runAwaySpeed = 2.16f;
        [SerializeField] private string _runAwayAnimationStart;
        [SerializeField] private string _runAwayAnimationLoop;

        [SerializeField] private TacticMapFlowManager _flow;

        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _deathSfx;
        [SerializeField] private AudioEvent _runawaySfx;
        #endregion

        #region PROPERTIES
        private TacticMapGraph TacticMap => _flow.TacticMap;
        private TacticMapCamera Camera => _flow.Camera;
        #endregion

        #region EXPOSED METHODS
        /// <summary>
        /// If the death clip is playing, the method waits for it to finish. The boss then backs
        /// away opposite to its facing while the start clip plays. The method returns only once
        /// both the clip and the movement are done.
        /// </summary>
        internal IEnumerator PlayLeftMap()
        {
            EDirection direction = CurrentDirection;
            yield return Camera?.FocusNode(CurrentNode);
            // The wait only happens when the death clip is the current one; otherwise the method
            // goes straight on to the run-away.
            if (_animPlayer.Current == GetAnimation("death", direction))
                yield return _animPlayer.WaitForCurrentChange(GetAnimation("death", direction));


            yield return Camera?.FocusNode(CurrentNode);
            Vector3 directionOffset = TacticMap.GetWorldDirectionOffset(direction.Reverse()).normalized;
            // The lerp runs as its own coroutine alongside the animation and is waited on last.
            var lerpRoutine = transform.LerpPosition(_runAwayDuration, transform.position + _runAwaySpeed * directionOffset).StartCoroutine();
            _audioPlayer.SafePlay(_runawaySfx, transform);
            LoopAnim(_runAwayAnimationLoop, direction);
            yield return PlayAnimRoutine(_runAwayAnimationStart, direction, string.Empty, false);
            yield return lerpRoutine;
        }
        /// <summary>
        /// The boss moves opposite to the given direction and plays the move loop facing that
        /// reversed way, so it faces where it runs. It is hidden once the lerp ends.
        /// </summary>
        internal IEnumerator RunOut(EDirection direction)
        {
            yield return Camera?.FocusNode(CurrentNode);
            Vector3 directionOffset = TacticMap.GetWorldDirectionOffset(direction.Reverse()).normalized;
            var lerpRoutine = transform.LerpPosition(_runAwayDuration, transform.position + _runAwaySpeed * directionOffset).StartCoroutine();
            LoopAnim("move", direction.Reverse());
            yield return lerpRoutine;
            Hide();
        }


        internal IEnumerator PrepareIntro()
        {
            Debug.Log($"<color=yellow>Abul Abbas PLAY INTRO</color>", this);
            yield return Camera?.FocusNode(CurrentNode, _introCameraFocusOffset);
        }
        /// <summary>
        /// The touch-ground fx and the intro sound start at the same moment as the shadow fade and
        /// the arrival animation.
        /// </summary>
        internal IEnumerator PlayIntro(EDirection direction, BossSheet bossSheet, AudioEvent introSfx)
        {
            // Alpha is zeroed before the reveal so the shadow fades in along the curve instead of
            // popping in.
            _shadow.SetColorAlpha(0);
            BossReveal();
            var fadeRoutine = ShadowAlphaCurve(_shadowAlphaIntro, _shadowAnimationDuration).StartCoroutine();
            var introRoutine = IntroAnim(direction).StartCoroutine();
            var fx = _onTouchGroundFx.Get(CurrentNode.ElevatedPosition, false, Renderer.sortingOrder, Renderer.sortingLayerName, null, this.gameObject.layer);
            var audio = _audioPlayer.SafePlay(introSfx, this);

            yield return fx.PlayAfter(_playIntroAfterFrameCount);
            // This frame wait begins only after the fx wait above, so the announcement begins
            // after both counts have passed.
            yield return Tick.WaitForFrames(_playIntroAnnoncementAtFrame);
            // The audio handle may be null, hence the null-conditional calls on both pause and
            // resume.
            audio?.Pause();
            Tick.Pause(true);

            yield return _annoncementReference.SafeGetObject().Play(bossSheet);

            audio?.Resume();
            Tick.Pause(false);

            // Both routines were already running; these yields only wait for whatever is left of
            // them.
            yield return introRoutine;
            yield return fadeRoutine;
        }
        /// <summary>
        /// This is the only way to reach the base reveal, because Reveal below is overridden to do
        /// nothing.
        /// </summary>
        internal void BossReveal() => base.Reveal();

        /// <summary>
        /// This is the mirror of RunOut. The boss is placed _runAwaySpeed units back along the
        /// direction and lerped to where it stood. For example, at (5,0,0) with an offset of
        /// (1,0,0), it starts at (2.84,0,0).
        /// </summary>
        internal IEnumerator RunIn(EDirection direction)
        {
            Show();
            LoopAnim("move", direction);
            Vector3 directionOffset = TacticMap.GetWorldDirectionOffset(direction).normalized;
            Vector3 targetPosition = transform.position;
            Vector3 startPosition = targetPosition - _runAwaySpeed * directionOffset;
            transform.position = startPosition;

            var lerpRoutine = transform.LerpPosition(_runAwayDuration, targetPosition).StartCoroutine();

            yield return lerpRoutine;

            LoopAnim("idle", direction);
        }

        public override void Reveal() { }
        public override IEnumerator Die(EDirection direction, string attackerWeapon)
        {
            // The base death routine is started detached and not awaited, so Die finishes at once.
            // The loop is cancelled and the death sound plays right after the death routine
            // starts.
            base.Die(direction, attackerWeapon).StartCoroutine();
            _animPlayer.CancelLoop();
            _audioPlayer.SafePlay(_deathSfx, transform);
            yield break;
        }
        #endregion

        #region PRIVATE
        private IEnumerator IntroAnim(EDirection direction)
        {
            yield return PlayAnimRoutine(_introArrival, direction, string.Empty, false);
            // Idle loops in CurrentDirection, which can differ from the direction given to the
            // intro.
            LoopAnim("idle", CurrentDirection);
        }
        #endregion
    }
}
