/*
 * Drives the Big Shiee boss on the map: showing, firing and hiding its uber cannon, choosing a
 * backward move loop, restoring the cannon idle after a load and playing a layered death sequence.
 * The cannon flag is kept in step with the boss's node setup, so each change of it is followed by
 * a node reset or by a clear and setup. The death sequence runs effects, camera shakes and
 * blinking as concurrent routines collected in a pooled list. The camera stays locked on the boss
 * until they finish.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.DragonNosuke;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    public class BigShieeInstance : BossInstance
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private Vector2 _cameraOffset = new Vector2(-1, 1);
        [SerializeField] private int _lingeringFramesAfterDeath = 10;
        [SerializeField] private DragonNosukeInstance.SDeathFxs _vfxDeath;

        private BigShieeInstanceView _bsview;
        public BigShieeInstanceView BsView => _bsview ??= _view as BigShieeInstanceView;
        public bool UberCannonOut { get; private set; }

        /// <summary>
        /// Nodes are cleared under the old flag and set up under the new one, so node setup sees
        /// the current cannon state.
        /// </summary>
        public void SetUberCannonMode(TacticMapGraph graph, bool uberCannonOut)
        {
            ClearNodes(graph);
            UberCannonOut = uberCannonOut;
            SetupNodes(graph);
        }

        public IEnumerator PrepareUberCannon(TacticMapGraph graph)
        {
            // The flag and nodes change only once the appear animation has finished and the cannon
            // idle loop has started.
            yield return _view.PlayAnimRoutine("cannonAppear", _view.CurrentDirection, null, true);
            _view.PlayLoop("idleCannon", _view.CurrentDirection);
            UberCannonOut = true;
            ResetNodes(graph);
        }

        public IEnumerator PerformUberCannon()
        {
            yield return _view.PlayAnimRoutine("cannonFire", _view.CurrentDirection, null, false);
        }

        public IEnumerator HideUberCannon(TacticMapGraph graph)
        {
            yield return _view.PlayAnimRoutine("cannonDisappear", _view.CurrentDirection, null, true);
            _view.PlayLoop("idle", _view.CurrentDirection);
            UberCannonOut = false;
            ResetNodes(graph);
        }

        public override IEnumerator PlayDeath()
        {
            // The death sound is stopped only at the end, after every routine and the lingering
            // frames.
            IAudioEventPlayer sfx = _audioPlayer.SafePlay(_sfxDeath);
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            using (_flow.Camera.FollowTargetScope(transform, _cameraOffset, lockCamera: true))
            {
                CoroutineHelper.StartAndAddRoutine(DeathFxs(), routines);
                CoroutineHelper.StartAndAddRoutine(Camshakes(), routines);
                // Blinking starts only after the optional hit has played, while effects and shakes
                // are already running.
                if (_vfxDeath.playHit)
                    yield return PlayHit();
                CoroutineHelper.StartAndAddRoutine(Blink(), routines);
                _view.BossLoopAnim("destroy");
                yield return CoroutineHelper.WaitForRoutines(routines);
                // Keeps the destroy loop and the camera lock on screen for a fixed number of
                // frames after the last routine ends.
                yield return Tick.WaitForFrames(_lingeringFramesAfterDeath);
                _audioPlayer.SafeStop(sfx);
            }
        }

        protected override bool UseAlternativePatron() => false;
        protected override IEnumerator OnRestore(BossData data, TacticMapGraph graph)
        {
            // After a restore with the cannon out, the idle loop with the cannon is played.
            if (UberCannonOut)
                BsView.BossLoopAnim("idleCannon");
            this.TryCallUpdateCallbackOrDelay();
            yield break;
        }

        protected override void LoopMove(Node pivotTarget)
        {
            // Moving toward a larger y coordinate plays a dedicated backward loop; every other
            // direction uses the base behaviour.
            if (pivotTarget.Coordinates.y > CurrentNode.Coordinates.y)
            {
                _view.BossLoopAnim("moveBackward");
                return;
            }

            base.LoopMove(pivotTarget);
        }

        private IEnumerator DeathFxs()
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                foreach (DragonNosukeInstance.SFxs fx in _vfxDeath.fxs)
                {
                    CoroutineHelper.StartAndAddRoutine(Play(fx), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        private IEnumerator Play(DragonNosukeInstance.SFxs fx)
        {
            if (fx.delay > 0)
                yield return Tick.WaitForFrames(fx.delay);

            // The extra 1 keeps each effect above the boss renderer even at a sortOffset of 0.
            // With a renderer order of 10 and a sortOffset of 2, the effect draws at 13.
            int sortOffset = 1 + fx.sortOffset;
            FxConfig config = fx.fx.Get(transform.position + fx.offset, sortingOrder: Renderer.sortingOrder + sortOffset, sortingLayer: Renderer.sortingLayerName);
            yield return FxPlayer.Play(config);
        }

        private IEnumerator Blink()
        {
            foreach (DragonNosukeInstance.SBlink blink in _vfxDeath.blinks)
            {
                _view.SetMaterialIgnoreDepth(blink.material);
                _view.ForceSetColor(blink.color);
                yield return Tick.WaitForFrames(blink.frames);
            }
        }

        private IEnumerator Camshakes()
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                foreach (DragonNosukeInstance.SCamshake shake in _vfxDeath.camshakes)
                {
                    // Delays are waited one after another, so they add up: delays of 5 and 10
                    // frames start shakes at frames 5 and 15. The method then waits for all
                    // started shakes.
                    yield return Tick.WaitForFrames(shake.delay);
                    CoroutineHelper.StartAndAddRoutine(CamShake.Shake(shake.intensity, shake.duration), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        private void PlayDeathDebug()
        {
            CoroutineHelper.StartCoroutine(PlayDeath().Append(() => _view.BossLoopAnim("idle")));
        }
    }
}
