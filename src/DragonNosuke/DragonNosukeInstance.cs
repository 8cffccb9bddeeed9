/*
 * Drives the Dragon Nosuke boss through coroutine steps that a caller yields on: turning its
 * turret one clockwise step at a time, leaping off the map and landing on a target node, sliding
 * to a neighbouring node, and a layered death sequence. Each move first detaches the boss from its
 * node through SetNode(null), which blocks node computing, rebuilds nodes and clears path
 * modifiers; it reattaches only when the boss lands. PlayDeath runs the effects, camera shakes and
 * blinks described by _vfxDeath side by side while the camera follows the boss, and waits for all
 * of them.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.MetalSlug.TacticMap.Flow;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.TacticMap.FillingNodesAlgorithms;
using Rentetor.Tools;
using Rentetor.Tools.Audio;

namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
    public class DragonNosukeInstance : BossInstance
    {
        [SerializeField] private AudioEvent _sfxJumpStart;
        [SerializeField] private AudioEvent _sfxJumpStop;

        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private SDeathFxs _vfxDeath;
        /// <summary>
        /// Offset handed to the camera together with the boss transform while the camera follows it
        /// during the death sequence.
        /// </summary>
        [SerializeField] private Vector2 _cameraOffset = new Vector2(-1, 1);

        private DragonNosukeInstanceView _dnView;
        /// <summary>
        /// Cast of the base view, made on first use and cached once it succeeds.
        /// </summary>
        private DragonNosukeInstanceView DnView => _dnView ??= _view as DragonNosukeInstanceView;

        public EDirection TurretDirection => DnView.turretDirection;

        [System.Serializable]
        public struct SBlink
        {
            /// <summary>
            /// One step of the death blink: material and colour applied together and held for the
            /// given number of ticks.
            /// </summary>
            public Material material;
            public Color color;
            public int frames;
        }

        [System.Serializable]
        public struct SCamshake
        {
            /// <summary>
            /// Ticks waited after the previous shake was started, so delays add up: delays 5 and 10
            /// start shakes at ticks 5 and 15.
            /// </summary>
            public int delay;
            public float intensity;
            public float duration;
        }

        [System.Serializable]
        public struct SDeathFxs
        {
            public List<SFxs> fxs;
            public bool playHit;
            public List<SBlink> blinks;
            public List<SCamshake> camshakes;
        }

        [System.Serializable]
        public struct SFxs
        {
            public Vector3 offset;
            /// <summary>
            /// Ticks waited from the start of the death sequence before this effect spawns; zero or
            /// less spawns it at once.
            /// </summary>
            public int delay;
            public int sortOffset;
            public FxHandle fx;
        }

        public IEnumerator SetTurretDirection(EDirection direction)
        {
            // Only clockwise steps are taken, so a target just counter-clockwise of the turret is
            // reached the long way round, with a turn animation for every step; Undefined ends the
            // loop at once.
            while (direction != DnView.turretDirection && direction != EDirection.Undefined)
            {
                EDirection newDir = DnView.turretDirection.RotateClockwise();
                yield return _view.BossPlay("turn" + newDir.ToString());
                // The direction is stored only after its turn animation has finished.
                DnView.turretDirection = newDir;
            }
        }

        public IEnumerator JumpUp(TacticMapGraph graph)
        {
            // Detaching before SetupNodes lets the rebuilt nodes leave out the boss while it is
            // airborne.
            SetNode(null);
            SetupNodes(graph);
            graph.ClearPathModifiers();

            _audioPlayer.SafePlay(_sfxJumpStart);
            _view.CancelLoop();

            yield return PlayAnim("jumpStart");
            // Rises 10 units over half a second and is then hidden; JumpTo expects to start from
            // this raised, hidden state.
            yield return transform.LerpPosition(.5f, transform.position.AddY(10));
            _view.Hide();
        }

        public IEnumerator JumpTo(TacticMapGraph graph, int fallFramesDuration, Node target, int sortingLayer, int sortingOrder)
        {
            SetNode(target);
            // Starts 10 units above the position it had, so the fall mirrors the rise in JumpUp.
            transform.position += new Vector3(0, 10);

            _view.SetLayerOrder(sortingLayer, sortingOrder);
            _view.Show();

            // Turns a tick count into seconds, so the fall lasts fallFramesDuration ticks.
            float runTimeDuration = Tools.Tick.FrameDuration * fallFramesDuration;

            // The landing animation runs alongside the fall; the landing sound plays on touchdown
            // and the method still waits for the animation to end before rebuilding nodes.
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(PlayAnim("jumpEnd", "idle"));
            yield return transform.LerpPosition(runTimeDuration, target.ElevatedPosition);
            _audioPlayer.SafePlay(_sfxJumpStop);
            yield return anim;

            SetupNodes(graph);
        }

        public IEnumerator MoveTo(TacticMapGraph graph, Node target, float duration, bool setNodeOnReachTarget = true)
        {
            // The direction, which picks the move animation, is computed first, from the node the
            // boss starts on.
            EDirection moveDirection = CurrentNode.DirectionToNotAligned(target);
            SetNode(null);
            SetupNodes(graph);
            graph.ClearPathModifiers();
            string anim = "move" + moveDirection.ToString();
            _view.BossLoopAnim(anim);

            yield return transform.LerpPosition(duration, target.ElevatedPosition);
            _view.BossLoopAnim("idle");

            // With false, the boss stays detached and node computing stays blocked until a later
            // SetNode.
            if (setNodeOnReachTarget)
            {
                SetNode(target);
                SetupNodes(graph);
            }
        }

        public override void SetNode(Node node)
        {
            ClearNodesCache();
            _view.SetNode(node, false);
            // A null node blocks node computing; any real node unblocks it.
            BlockNodesComputing = node == null;
        }

        public override IEnumerator PlayDeath()
        {
            _audioPlayer.SafePlay(_sfxDeath);
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                // The follow scope spans every routine below, so the camera keeps following until
                // the whole sequence has finished.
                using (_flow.Camera.FollowTargetScope(transform, _cameraOffset, true))
                {
                    CoroutineHelper.StartAndAddRoutine(DeathFxs(), routines);
                    CoroutineHelper.StartAndAddRoutine(Camshakes(), routines);

                    if (_vfxDeath.playHit)
                    {
                        // The hit is awaited, so the blinks below start only after it, while
                        // effects and shakes are already running.
                        yield return PlayHit();
                    }

                    CoroutineHelper.StartAndAddRoutine(Blink(), routines);

                    _view.BossLoopAnim("Death");

                    yield return CoroutineHelper.WaitForRoutines(routines);
                }
            }
        }

        private IEnumerator DeathFxs()
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (SFxs fx in _vfxDeath.fxs)
                {
                    CoroutineHelper.StartAndAddRoutine(Play(fx), routines);
                }
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        private IEnumerator Play(SFxs fx)
        {
            if (fx.delay > 0)
            {
                yield return Tick.WaitForFrames(fx.delay);
            }
            // Draws the effect one order above the boss plus the offset: with the renderer at
            // order 10, an offset of 0 gives 11 and an offset of -2 gives 9, behind the boss.
            int sortOffset = 1 + fx.sortOffset;
            yield return FxPlayer.Play(fx.fx.Get(transform.position + fx.offset, sortingLayer: Renderer.sortingLayerName, sortingOrder: Renderer.sortingOrder + sortOffset));
        }

        private IEnumerator Blink()
        {
            // Steps are applied in list order and nothing resets them, so the last material and
            // colour remain on the view.
            foreach (SBlink blink in _vfxDeath.blinks)
            {
                _view.SetMaterialIgnoreDepth(blink.material);
                _view.ForceSetColor(blink.color);
                yield return Tick.WaitForFrames(blink.frames);
            }
        }

        private IEnumerator Camshakes()
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (SCamshake shake in _vfxDeath.camshakes)
                {
                    yield return Tick.WaitForFrames(shake.delay);
                    // Shakes are started without waiting, so a long shake can overlap the next
                    // one.
                    CoroutineHelper.StartAndAddRoutine(CamShake.Shake(shake.intensity, shake.duration), routines);
                }
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        private void PlayDeathDebug()
        {
            // Starts the death sequence with nothing waiting on it.
            CoroutineHelper.StartCoroutine(PlayDeath());
        }
    }
}
