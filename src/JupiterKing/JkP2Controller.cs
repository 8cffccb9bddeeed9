/*
 * Drives the cinematic parts of the Jupiter King's second phase: the transition into phase three
 * and the escape scene played when the boss dies. Transition first runs the shared visuals: focus,
 * sound, animation, an addressable explosion effect and a white fade. It then hides the players,
 * spawns the next stage, initializes phase three and runs its intro. Death chooses a general from
 * serialized data, runs the camera zoom alongside the dialogs, then flies a helicopter in and out.
 * PlayTransition and PlayDeath replay only the visuals through the shared DebugRoutine and restore
 * idle state when they finish.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Asset;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.GUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    [System.Serializable]
    internal class JkP2Controller : JkPhaseController<JkP2Move, JkP2Attack>
    {
        [SerializeField] private DeathSequence _deathSequence;
        [SerializeField] private TransitionSequence _transitionSequence;
        /// <summary>
        /// Handle kept so HideFx can release the instantiated effect; it is assigned only when
        /// ExplosionFx has to instantiate the effect.
        /// </summary>
        private AsyncOperationHandle<GameObject> _fxInstanceInstantiateOperation;



        /// <summary>
        /// Both initialization and restore are delegated to the move component, which owns the
        /// shared context.
        /// </summary>
        public override IEnumerator Init() => _move.Init();
        public override IEnumerator Restore() => _move.Restore();
        
        
        
        /// <summary>
        /// Explosion effect renderer, created lazily in ExplosionFx and cleared in HideFx.
        /// </summary>
        private SpriteRenderer FxInstance { get; set; }
        /// <summary>
        /// Transition sound started in TransitionVisuals, paused later by WaitAndPauseAudio and
        /// passed to the phase-three intro, after which the field is cleared.
        /// </summary>
        private IAudioEventPlayer SfxInstance { get; set; }
        /// <summary>
        /// Replays only the transition visuals, stopping any earlier debug playback first so two
        /// runs do not overlap, then resets the screen and the idle loop.
        /// </summary>
        private void PlayTransition()
        {
            DebugRoutine.SafeStopIfRunning();
            DebugRoutine = CoroutineHelper.StartCoroutine(TransitionVisuals().Append(ResetTransition));
        }
        /// <summary>
        /// Full handoff from phase two to phase three; players are hidden before the next stage
        /// spawns and placed again only after phase three is initialized.
        /// </summary>
        public IEnumerator Transition()
        {
            JkContext context = _move.Context;
            context.controller.ClearPlayerNodes();
            
            yield return TransitionVisuals();

            context.controller.HidePlayers();
            
            // Spawning the next stage and initializing phase three both happen inside the audio
            // player's lock scope, which is disposed before the players are placed.
            using (Context.audioPlayer.LockScope())
            {
                yield return context.controller.SpawnNext(true);
                yield return context.jkP3Controller.Init();
            }
            Context.controller.PlacePlayers();
            
            // The transition sound still held in SfxInstance goes to the intro, and the field is
            // cleared afterwards so later transitions start from an empty reference.
            yield return context.jkP3Controller.Intro(SfxInstance);
            SfxInstance = null;
        }

        /// <summary>
        /// The pause coroutine and the transition animation run alongside this routine; the
        /// animation is awaited only after the explosion and the fade, so the first room is
        /// destroyed once all of them have finished.
        /// </summary>
        private IEnumerator TransitionVisuals()
        {
            JkContext context = _move.Context;
            yield return context.Focus();
            SfxInstance = context.Play(_transitionSequence.audio);
            // Started without waiting, so the sound keeps playing for delayBeforePauseAudio
            // seconds (2 by default) while the sequence goes on.
            CoroutineHelper.StartCoroutine(WaitAndPauseAudio());
            var anim = CoroutineHelper.StartCoroutine(context.PlayAnimCancelLoop("transition"));
            // With the default of 22 frames, the explosion begins 22 frames after the transition
            // animation starts.
            yield return Tick.WaitForFrames(_transitionSequence.framesBeforeFx);
            yield return ExplosionFx();
            Context.audioPlayer.PlayMusic(_transitionSequence.p2Music, false);
            // The fade uses white here; ResetTransition sets the color back to black for later
            // fades.
            BlackScreen.SetColor(Color.white);
            yield return BlackScreen.Fade(true);
            yield return anim;
            HideFx();
            Context.jkP1Controller.DestroyRoom1();
        }
        
        /// <summary>
        /// Turns off shadows in every room, then grows and fades in the explosion effect. Scale and
        /// alpha change in parallel, and the routine ends when both are done.
        /// </summary>
        private IEnumerator ExplosionFx()
        {
            foreach (TacticMapRoom room in Context.Rooms) room.SetShadows(false);
            // HideFx clears the reference, so a new instance is created on each transition that
            // follows a HideFx.
            if (FxInstance.IsNull())
            {
                _fxInstanceInstantiateOperation = Addressables.InstantiateAsync(_transitionSequence.fxPrefabReference);
                yield return _fxInstanceInstantiateOperation;
                FxInstance = _fxInstanceInstantiateOperation.Result.GetComponent<SpriteRenderer>();
            }
            
            // Centered on the boss's current node. With the defaults, the scale grows from 0.1 to
            // 1.5 over 1 second while the alpha lerps from 0.1 toward the target over 1 second.
            FxInstance.transform.position = _move.Context.CurrentNode.ElevatedPosition;
            FxInstance.transform.localScale = _transitionSequence.startScale * Vector3.one;
            FxInstance.SafeSetAlpha(_transitionSequence.startalpha);
            FxInstance.SafeSetGameobjectActive(true);
            var alpha = CoroutineHelper.StartCoroutine(FxInstance.LerpAlpha(_transitionSequence.targetAlpha, _transitionSequence.alphaDuration));
            yield return FxInstance.transform.LerpScale(_transitionSequence.scaleDuration, _transitionSequence.targetScale * Vector3.one);
            yield return alpha;
        }

        private IEnumerator WaitAndPauseAudio()
        {
            yield return new RentetorWaitForSeconds(_transitionSequence.delayBeforePauseAudio);
            SfxInstance?.Pause();
        }
        private void HideFx()
        {
            FxInstance.SafeSetGameobjectActive(false);
            FxInstance.transform.localScale = _transitionSequence.startScale * Vector3.one;
            FxInstance.SafeSetAlpha(_transitionSequence.startalpha);
            // Releases the instance created by InstantiateAsync through the stored handle.
            Addressables.ReleaseInstance(_fxInstanceInstantiateOperation);
            FxInstance = null;
        }
        /// <summary>
        /// Undoes what TransitionVisuals leaves behind during a replay: it returns the boss to its
        /// idle loop, clears the fade immediately and restores the black fade color.
        /// </summary>
        private void ResetTransition()
        {
            _move.Context.LoopAnim("idle");
            BlackScreen.FadeImmediate(false);
            BlackScreen.SetColor(Color.black);
        }





        /// <summary>
        /// Debug replay coroutine shared by PlayTransition and PlayDeath, so starting either one
        /// stops the one already running.
        /// </summary>
        private WaitForRentetorCoroutine DebugRoutine { get; set; }

        private void PlayDeath()
        {
            DebugRoutine.SafeStopIfRunning();
            DebugRoutine = CoroutineHelper.StartCoroutine(Death().Append(ResetDeath));
        }
        
        /// <summary>
        /// Restores the head state and the idle body animation after a death replay.
        /// </summary>
        private void ResetDeath()
        {
            JupiterKingInstanceView jkView = _move.Context.jkP2.JkView;
            jkView.HeadActivationScope().Dispose();
            jkView.BossLoopAnim("idle");
        }
        
        
        /// <summary>
        /// The escape cutscene prepares phase three with the dialog sheet first. The zoom then runs
        /// alongside the dialogs, and both must finish before the helicopter sequence starts.
        /// </summary>
        internal IEnumerator Death()
        {
            JkContext context = _move.Context;
            context.jkP3Controller.PrepareDeathSequence(_deathSequence.dialogSheet);
            yield return context.Focus();

            General general = GetGeneral();

            var zoomIn = CoroutineHelper.StartCoroutine(ZoomIn());
            yield return Dialogs(general.dialog);
            yield return zoomIn;
            yield return Helicopter(general.id);
        }

        /// <summary>
        /// Waits framesBeforeZoomIn frames (35 by default), then moves the camera's pixels-per-unit
        /// toward zoomPPU (136 by default) while focusing the boss with zoomOffset.
        /// </summary>
        private IEnumerator ZoomIn()
        {
            yield return Tick.WaitForFrames(_deathSequence.framesBeforeZoomIn);
            TacticMapFlowManager flow = _move.Context.flow;
            var zoom = CoroutineHelper.StartCoroutine(flow.Camera.PPURoutine(_deathSequence.zoomPPU));
            yield return flow.FocusBoss(_deathSequence.zoomOffset);
            yield return zoom;
        }

        /// <summary>
        /// The first dialog and the positional audio start together with the escape animations. The
        /// general's reply plays only after the first dialog ends, then the laugh-talk dialog, and
        /// finally the laugh loop is held for laughFrames frames (10 by default).
        /// </summary>
        private IEnumerator Dialogs(JkP3Controller.DialogSequence generalDialog)
        {
            JkContext context = _move.Context;
            JupiterKingInstanceView view = context.jkP2.JkView;
            JkP3Controller jkP3 = context.jkP3Controller;
            
            var firstDialog = CoroutineHelper.StartCoroutine(jkP3.PlaySequence(_deathSequence.first));
            Context.PlayCurrentPosition(_deathSequence.audio);
            
            yield return context.PlayAnimCancelLoop("escapeBegin");
            view.HeadActivationScope();
            context.LoopAnim("escapeLoop");
            
            yield return view.HeadAnim("escapeTalkieBegin");
            view.HeadLoop("escapeTalkie");
            
            yield return firstDialog;
            yield return jkP3.PlaySequence(generalDialog);

            yield return view.HeadAnim("escapeTalkieEnd");
            view.HeadLoop("escapeLaughTalk");
            
            yield return CoroutineHelper.StartCoroutine(jkP3.PlaySequence(_deathSequence.second));
            view.HeadLoop("escapeLaugh");
            yield return Tick.WaitForFrames(_deathSequence.laughFrames);
        }

        /// <summary>
        /// The helicopter arrives and the camera zooms back out. The boss then boards through the
        /// door animations keyed by the general id, and the helicopter leaves after delayBeforeOut
        /// seconds.
        /// </summary>
        private IEnumerator Helicopter(string general)
        {
            JupiterKingInstanceView jkView = _move.Context.jkP2.JkView;
            yield return jkView.HelicopterIn(_deathSequence.helicoOffsetIn, _deathSequence.helicoLerpIn);
            yield return ZoomOut();
            yield return HelicopterOpen(general);
            yield return HelicopterOut();
        }

        private IEnumerator HelicopterOpen(string general)
        {
            JupiterKingInstanceView view = _move.Context.jkP2.JkView;
            yield return view.HelicopterOpenDoor(general);
            yield return view.HeadAnim("escape");
            view.HeadLoop("escapeEmpty");
            yield return view.HelicopterJumpIn(general);
        }

        private IEnumerator HelicopterOut()
        {
            yield return new RentetorWaitForSeconds(_deathSequence.delayBeforeOut);
            JupiterKingInstanceView jkView = _move.Context.jkP2.JkView;
            yield return jkView.HelicopterOut(_deathSequence.helicoOffsetOut, _deathSequence.helicoLerpOut);
        }
        
        private IEnumerator ZoomOut()
        {
            var zoom = CoroutineHelper.StartCoroutine(_move.Context.flow.Camera.ResetPPU());
            yield return _move.Context.flow.FocusBoss(_deathSequence.zoomOutOffset);
            yield return zoom;
        }
        
        /// <summary>
        /// Maps the provider's boss sheet to a general by comparing it against the abbas entry and
        /// then the oneil entry; any other sheet falls back to the paqar entry.
        /// </summary>
        private General GetGeneral()
        { 
            BossSheet generalSheet = _deathSequence.generalProvider.GetGeneral();
            if (generalSheet == _deathSequence.abbas.boss) return _deathSequence.abbas;
            if (generalSheet == _deathSequence.oneil.boss) return _deathSequence.oneil;
            return _deathSequence.paqar;
        }
        
        /// <summary>
        /// Serialized settings for the escape scene: offsets and lerp values drive the helicopter
        /// and camera moves, while the frame counts and delays time each step.
        /// </summary>
        [System.Serializable]
        private class DeathSequence
        {
            public AudioEvent audio;
            [Header("Offset")]
            public Vector2 helicoOffsetIn;
            public float helicoLerpIn = 1f;
            public Vector2 helicoOffsetOut;
            public float delayBeforeOut = 1f;
            public float helicoLerpOut = 1f;
            public Vector2 zoomOffset;
            public Vector2 zoomOutOffset; 
            public int framesBeforeZoomIn = 35;
            public int zoomPPU = 136;
            
            [Space, Header("Dialogs")]
            public CharacterSheet dialogSheet;
            public GeneralProvider generalProvider;
            public JkP3Controller.DialogSequence first;
            
            [Space] 
            public General paqar;
            public General abbas;
            public General oneil;
            
            [Space, Header("Laugh")]
            public JkP3Controller.DialogSequence second;
            public int laughFrames = 10;
        }

        /// <summary>
        /// Serialized timing, scale and alpha settings for the transition effect; startScale and
        /// startalpha are also the values HideFx restores.
        /// </summary>
        [System.Serializable] private class TransitionSequence
        {
            public AudioEvent p2Music;
            public AudioEvent audio;
            public AssetReferenceGameObject fxPrefabReference;
            public AssetReferenceAtlasedSprite explosionDome;
            public float delayBeforePauseAudio = 2f;
            public int framesBeforeFx = 22;
            public float scaleDuration = 1f;
            public float startScale = 0.1f;
            public float targetScale = 1.5f;
            public float alphaDuration = 1f;
            public float startalpha = 0.1f;
            public float targetAlpha = 1.5f;
        }
        
        /// <summary>
        /// One selectable general: the boss sheet matched in GetGeneral, the id passed to the
        /// helicopter door and boarding animations, and the dialog played during the escape.
        /// </summary>
        [System.Serializable]
        private class General
        {
            public BossSheet boss;
            public string id;
            public JkP3Controller.DialogSequence dialog;
        }
    }
}
