/*
 * Runs the first phase of the boss: a one-time setup, a scripted intro of camera zooms, audio and
 * animations, and the scripted handover to phase two. Init runs once per context, guarded by
 * Context.p1Initialized. PlayIntro chains IntroPart1 and IntroPart2 and keeps their audio players
 * in IntroAudio and IntroAudio2, so OnBanner can pause or resume them and OnSkipIntro can stop
 * them. Transition awaits its helpers strictly in sequence and keeps Context.p1ToP2Transition
 * raised until phase two has reached its spawn point. SpawnRoom1 and DestroyRoom1 add or remove
 * one instance of the room1 prefab, found by a name containing its Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.Annoncement;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.ResourceHandling;
using Rentetor.Tools.References;
using UnityEngine;
using Rentetor.MetalSlug.TacticMap.Cameras;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    /// <summary>
    /// Phase controller built on a JkP1Move and a JkP1Attack module; all tuning for the intro and
    /// the transition lives in the two serialized sequence objects below.
    /// </summary>
    [Serializable]
    public class JkP1Controller : JkPhaseController<JkP1Move, JkP1Attack>
    {
        //--------------------------------------------------------------------------------------------------------------
        #region Classes
        [Serializable] private class IntroSequence
        {
            /// <summary>
            /// Started at the very start of IntroPart1; its player is kept in IntroAudio.
            /// </summary>
            public AudioEvent lavaOut;

            /// <summary>
            /// When true, audio starts in IntroPart1 together with lavaOut; otherwise it starts at
            /// the top of IntroPart2.
            /// </summary>
            public bool audioOnStart = true;
            public AudioEvent audio;
            /// <summary>
            /// Seconds waited after the second zoom in IntroPart2, whichever part started audio.
            /// </summary>
            public float delayAfterAudio;

            // Zoom
            public int zoomPPU = 136;

            public Vector2 zoom1Offset;
            public float zoom1Duration = 0.3f;

            /// <summary>
            /// Counted from the start of the introBegin animation, which keeps running during the
            /// dezoom.
            /// </summary>
            public int framesBeforeDezoom1 = 6;
            public Vector2 dezoom1Offset;
            public float dezoom1Duration = 1.3f;

            public Vector2 zoom2Offset;
            public float zoom2Duration = 0.3f;

            public Vector2 zoom3Offset;
            /// <summary>
            /// Counted from the frame the head activation scope opens, before Context.Focus moves
            /// to zoom3Offset.
            /// </summary>
            public int framesBeforeZoom3 = 16;

            /// <summary>
            /// Measured from the same start frame as framesBeforeZoom3, not from the end of the
            /// focus: with 59 here and the focus done by frame 30, only 29 more frames are waited.
            /// </summary>
            public int framesBeforeDezoom2 = 59;
            public Vector2 dezoom2Offset;
            public float dezoom2Duration = 1.3f;
        }

        [Serializable] private class TransitionSequence
        {
            public AudioEvent p2Music;
            public AudioEvent audio;
            /// <summary>
            /// Its AnimationPrefix is preloaded and the sheet is put on the boss instance in
            /// ToP2Idle.
            /// </summary>
            public BossSheet jkP2;
            /// <summary>
            /// Matched against room names by Id in SpawnRoom1 and DestroyRoom1.
            /// </summary>
            public RoomHandle room1;

            /// <summary>
            /// Yields the name of every sorting layer defined in the project, in order.
            /// </summary>
            private IEnumerable<string> GetLayers()
            {
                foreach (SortingLayer layer in SortingLayer.layers)
                    yield return layer.name;
            }
            /// <summary>
            /// Resolved with SortingLayer.NameToID when the boss view is re-layered in ToP2Idle.
            /// </summary>
            public string sortingLayer;
            public int sortingOrder;
            /// <summary>
            /// Set to null at the end of ToP2Idle.
            /// </summary>
            public BossInstanceReference bossReference;

            //----------------------------------------------------------------------------------------------------------
            // Focus
            public Vector3 focusOffset = new Vector3(0, 2);
            public string shockAnim = "idleShoke";
            /// <summary>
            /// A value of 0 or less skips the shock loop and players run out at once.
            /// </summary>
            public int shockFrames = 50;
            public string characterRunOutAnimation = "move";
            public float characterRunOutDuration = 1f;
            /// <summary>
            /// Acts as a distance: the target is position plus this value times the unit direction,
            /// so 3 moves a player three world units toward characterRunOutDirection over
            /// characterRunOutDuration.
            /// </summary>
            public float characterRunOutSpeed = 1f;
            public EDirection characterRunOutDirection = EDirection.West;
            public int framesAfterRunOut = 8;

            public float offsetDuration = 1f;
            /// <summary>
            /// Moves the gameplay transforms in OffsetGameplay and is also added to room1's
            /// position in SpawnRoom1, so the spawned room matches the shifted layout.
            /// </summary>
            public Vector2 offset = new Vector2(4, 2);
            public string stompAnim = "stompLeft";

            public int framesBeforeDestroyRooms = 10;
            public int framesBetweenDestroyRooms = 2;
        }
        #endregion Classes
        //--------------------------------------------------------------------------------------------------------------
        #region Methods
        [SerializeField] private IntroSequence _introSequence;
        [SerializeField] private TransitionSequence _transitionSequence;

        /// <summary>
        /// Context.p1Initialized is set before awaiting the move module, so a second call made
        /// during that wait also returns immediately.
        /// </summary>
        public override IEnumerator Init()
        {
            if (Context.p1Initialized)
                yield break;

            // The audio lock stays held across the yields until the block ends.
            using (Context.audioPlayer.LockScope())
            {
                Context.p1Initialized = true;

                yield return _move.Init();
                // Units are hidden here; IntroPart2 reveals them again at its end.
                Context.instance.JkView.ClearAll();

                foreach (TacticMapRoom room in Context.Graph.RevealedRoomsContext.RevealedRooms)
                    room.HideUnits();
            }
        }

        public override IEnumerator Restore()
        {
            // Restoring the phase is left entirely to the attack module.
            return _attack.Restore();
        }

        //--------------------------------------------------------------------------------------------------------------

        private WaitForRentetorCoroutine DebugRoutine { get; set; }

        /// <summary>
        /// Both stay null until their audio is played, which is why OnBanner uses null-conditional
        /// calls.
        /// </summary>
        private IAudioEventPlayer IntroAudio { get; set; }
        private IAudioEventPlayer IntroAudio2 { get; set; }
        /// <summary>
        /// A running intro is stopped first, so repeated calls never leave two intros playing;
        /// Append runs IntroPart2 only once IntroPart1 ends.
        /// </summary>
        private void PlayIntro()
        {
            CoroutineHelper.SafeStopIfRunning(DebugRoutine);
            DebugRoutine = CoroutineHelper.StartCoroutine(IntroPart1().Append(IntroPart2()));
        }

        public IEnumerator IntroPart1()
        {
            // Unsubscribed at the end of IntroPart2 by assigning null, which clears every handler
            // on the event, not just this one.
            IntroAnnoncement.onPlay += OnBanner;
            IntroAudio = Context.PlayCurrentPosition(_introSequence.lavaOut);
            if (_introSequence.audioOnStart) IntroAudio2 = Context.PlayCurrentPosition(_introSequence.audio);
            yield return Context.Zoom(_introSequence.zoom1Offset, _introSequence.zoom1Duration);

            // Runs alongside the delay and dezoom; awaiting it last makes the part end only when
            // both camera and animation are done.
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(Context.PlayAnimCancelLoop("introBegin"));
            yield return Tick.WaitForFrames(_introSequence.framesBeforeDezoom1);
            yield return Context.Dezoom(_introSequence.dezoom1Offset, _introSequence.dezoom1Duration);
            yield return anim;
        }

        public IEnumerator IntroPart2()
        {
            JupiterKingInstanceView headView = Context.instance.JkView;

            if (!_introSequence.audioOnStart) IntroAudio2 = Context.PlayCurrentPosition(_introSequence.audio);

            yield return Context.Zoom(_introSequence.zoom2Offset, _introSequence.zoom2Duration);
            yield return new RentetorWaitForSeconds(_introSequence.delayAfterAudio);

            WaitForRentetorCoroutine dezoom = null;
            // The head animation runs inside this scope; the body returns to idle only after the
            // scope closes.
            using (headView.HeadActivationScope())
            {
                Context.LoopAnim("introBody");
                WaitForRentetorCoroutine loop = CoroutineHelper.StartCoroutine(headView.HeadAnim("introMorden"));

                int startFrame  = Tick.CurrentFrame;
                yield return Tick.WaitForFrames(_introSequence.framesBeforeZoom3);
                yield return Context.Focus(_introSequence.zoom3Offset);

                // If the focus took longer than framesBeforeDezoom2 frames, this count is zero or
                // negative.
                int waitFrames = startFrame + _introSequence.framesBeforeDezoom2 - Tick.CurrentFrame;
                yield return Tick.WaitForFrames(waitFrames);
                // Started without waiting, so the dezoom overlaps the rest of the head loop; it is
                // awaited after the idle loop starts.
                dezoom = CoroutineHelper.StartCoroutine(Context.Dezoom(_introSequence.dezoom2Offset, _introSequence.dezoom2Duration));

                yield return loop;
            }
            Context.LoopAnim("idle");

            yield return dezoom;

            // All revealed rooms reveal their units in parallel, undoing the hiding done in Init.
            List<TacticMapRoom> rooms = Context.Graph.RevealedRoomsContext.RevealedRooms;
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                foreach (TacticMapRoom room in rooms)
                    CoroutineHelper.StartAndAddRoutine(room.RevealUnits(), routines);

                yield return CoroutineHelper.WaitForRoutines(routines);
            }

            IntroAnnoncement.onPlay = null;
        }

        public void OnSkipIntro()
        {
            // Stops both intro players; OnBanner and the intro steps keep running unless stopped
            // elsewhere.
            Context.audioPlayer.SafeStop(IntroAudio);
            Context.audioPlayer.SafeStop(IntroAudio2);
        }
        /// <summary>
        /// True pauses both intro players while the banner plays; false resumes them.
        /// </summary>
        private void OnBanner(bool playingIntro)
        {
            if (playingIntro)
            {
                IntroAudio?.Pause();
                IntroAudio2?.Pause();
            }
            else
            {
                IntroAudio?.Resume();
                IntroAudio2?.Resume();
            }
        }

        public IEnumerator Transition()
        {
            Context.p1ToP2Transition = true;
            yield return ToP2Idle();
            yield return PlayersTransition();

            yield return Tick.WaitForFrames(_transitionSequence.framesAfterRunOut);
            // Read before DestroyRooms, which removes rooms from the flow, and passed on to
            // OffsetGameplay.
            TacticMapRoom firstRoom = Context.Rooms[0];
            yield return DestroyRooms();
            yield return OffsetGameplay(firstRoom);

            // Kept so the phase-one instance is still at hand for SwapP1AndP2 after PrepareP2
            // spawns the next boss.
            JupiterKingInstance jkP1 = Context.instance;
            yield return PrepareP2();
            Context.jkP2Controller.MoveModule.HideBorders(firstRoom);

            SwapP1AndP2(jkP1);
            yield return Context.controller.P2Move.GoToSpawnPoint();
            Context.p1ToP2Transition = false;
        }

        /// <summary>
        /// The phase-two animation table is loaded first so the later SetSheet can find its
        /// animations; the focus runs in parallel and is awaited only after the sheet swap.
        /// </summary>
        private IEnumerator ToP2Idle()
        {
            yield return CharacterAnimationsTable.LoadAsync(_transitionSequence.jkP2.AnimationPrefix);

            WaitForRentetorCoroutine focus = CoroutineHelper.StartCoroutine(Context.Focus(_transitionSequence.focusOffset));
            int layer = SortingLayer.NameToID(_transitionSequence.sortingLayer);
            Context.instance.JkView.SetLayerOrder(layer, _transitionSequence.sortingOrder);
            Context.PlayCurrentPosition(_transitionSequence.audio);
            Context.audioPlayer.PlayMusic(_transitionSequence.p2Music, true);
            yield return Context.PlayAnimCancelLoop("transition");

            yield return Context.instance.SetSheet(_transitionSequence.jkP2, Context.CurrentDirection, false);
            yield return focus;
            _transitionSequence.bossReference.SafeSetObject(null);
        }

        /// <summary>
        /// Assists are skipped; the rest lose their statuses and transition in parallel, and all
        /// players are hidden only once every routine ends.
        /// </summary>
        private IEnumerator PlayersTransition()
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                foreach (CharacterInstance player in Context.playerParty.Instances)
                {
                    if (Context.playerParty.IsAssist(player))
                        continue;

                    player.ClearStatuses();
                    CoroutineHelper.StartAndAddRoutine(PlayerTransition(player), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
                Context.controller.HidePlayers();
            }
        }

        private IEnumerator PlayerTransition(CharacterInstance player)
        {
            if (_transitionSequence.shockFrames > 0)
            {
                player.LoopAnim(_transitionSequence.shockAnim, EDirection.South);
                yield return Tick.WaitForFrames(_transitionSequence.shockFrames);
            }

            yield return RunOut(player, _transitionSequence.characterRunOutDirection);
        }

        /// <summary>
        /// The position lerp runs concurrently with the run animation and Show, both taking
        /// characterRunOutDuration.
        /// </summary>
        private IEnumerator RunOut(CharacterInstance player, EDirection direction)
        {
            TacticMapGraph graph = Context.flow.TacticMap;
            Node playerNode = player.CurrentNode;
            Transform tr = player.transform;
            // Normalized so characterRunOutSpeed alone sets the travelled distance.
            Vector3 moveDir = graph.GetWorldDirectionOffset(direction).normalized;
            WaitForRentetorCoroutine lerpRoutine = CoroutineHelper.StartCoroutine(tr.LerpPosition(_transitionSequence.characterRunOutDuration,
                                                                                                tr.position + _transitionSequence.characterRunOutSpeed * moveDir,
                                                                                                null, false, true));

            player.LoopAnim(_transitionSequence.characterRunOutAnimation, direction);
            yield return player.Show(_transitionSequence.characterRunOutDuration, false);
            yield return lerpRoutine;
        }

        /// <summary>
        /// The stomp animation starts first and drops begin framesBeforeDestroyRooms later; the
        /// first three rooms are dealt with only after every drop has finished.
        /// </summary>
        private IEnumerator DestroyRooms()
        {
            JkP2Move p2move = Context.jkP2Controller.MoveModule;
            List<TacticMapRoom> rooms = Context.Graph.RevealedRoomsContext.RevealedRooms;
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_transitionSequence.stompAnim));
            yield return Tick.WaitForFrames(_transitionSequence.framesBeforeDestroyRooms);

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                // Drops the platforms, the revealed rooms after the three jk rooms, one started
                // every framesBetweenDestroyRooms frames so they sink staggered. They are read from
                // a copy, since each drop takes its room out of the revealed list as it ends. With
                // fewer than three revealed rooms GetRange throws, so at least three must be
                // revealed here.
                foreach (TacticMapRoom platform in rooms.GetRange(3, rooms.Count - 3))
                {
                    CoroutineHelper.StartAndAddRoutine(p2move.DropRoomInLava(platform, true), routines);
                    yield return Tick.WaitForFrames(_transitionSequence.framesBetweenDestroyRooms);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);

                // Indices go from high to low, so if a removal also shrinks the revealed list,
                // rooms[1] and rooms[0] still name the same rooms; rooms[0] is only taken out of
                // the revealed context, not removed from the flow.
                Context.flow.RemoveRoom(rooms[2], true);
                Context.flow.RemoveRoom(rooms[1], true);
                Context.Graph.RevealedRoomsContext.Remove(rooms[0]);
            }

            // The stomp animation may still be playing, so it is awaited last.
            yield return anim;
        }

        /// <summary>
        /// The pooled graph transforms, the boss and the first room are moved together by offset
        /// while the camera follows the boss; the pooled list is released after the lerp ends.
        /// </summary>
        private IEnumerator OffsetGameplay(TacticMapRoom firstRoom)
        {
            List<Transform> transforms = null;
            using (PoolableList<Transform> components = Context.Graph.PoolTransforms(true, ref transforms))
            using (Context.FollowBoss(_transitionSequence.focusOffset, true))
            {
                transforms.Add(Context.instance.transform);
                transforms.Add(firstRoom.transform);
                yield return transforms.LerpPositions(_transitionSequence.offsetDuration, _transitionSequence.offset, null, false, true);
            }
        }

        /// <summary>
        /// The camera, boss display and audio stay locked while the next boss is spawned and
        /// initialized; the transition flag is raised again after SpawnNext.
        /// </summary>
        private IEnumerator PrepareP2()
        {
            Context.Graph.SetBoss(null);
            using (Context.flow.Camera.LockScope())
            using (TacticMapRoom.LockShowBossScope())
            using (Context.audioPlayer.LockScope())
            {
                yield return Context.controller.SpawnNext(false);

                Context.p1ToP2Transition = true;
                yield return Context.jkP2Controller.Init();

                Context.controller.PlacePlayers();
                Context.Graph.ClearAllView();
            }
        }

        /// <summary>
        /// Places phase two so its renderer lands on phase one's root: with phase one at (10,5) and
        /// a renderer local position of (0,2), phase two's root goes to (10,3). Phase one is hidden
        /// and destroyed only after phase two has copied its animations and is shown.
        /// </summary>
        private void SwapP1AndP2(JupiterKingInstance jkP1)
        {
            Vector3 offset = Context.jkP2.JkView.Renderer.transform.localPosition;
            Context.jkP2.transform.position = jkP1.transform.position - offset;
            Context.jkP2.JkView.CopyAnims(jkP1.JkView);
            Context.jkP2.Show();

            jkP1.Hide();
            jkP1.DestroyGO();
        }

        /// <summary>
        /// Returns without loading if any room under the grid already has a name containing the Id,
        /// so repeated calls create at most one copy; otherwise the prefab is loaded, instantiated
        /// under the grid, shifted by offset and made fully opaque.
        /// </summary>
        public IEnumerator SpawnRoom1()
        {
            string id = _transitionSequence.room1.Id;
            using (Context.Graph.Grid.PoolComponentsInChildren(false, out List<Room> rooms))
            foreach (Room room in rooms)
            {
                if (room.name.Contains(id))
                    yield break;
            }

            yield return _transitionSequence.room1.Load();

            Room room1 = UnityEngine.Object.Instantiate(_transitionSequence.room1.LoadedPrefab, Context.Graph.Grid.transform);
            room1.transform.position += _transitionSequence.offset.ToVector3();
            Context.jkP2Controller.MoveModule.HideBorders(room1);
            room1.SetAlpha(1);
        }

        /// <summary>
        /// Destroys only the first room whose name contains the Id; with none found nothing
        /// happens.
        /// </summary>
        public void DestroyRoom1()
        {
            string id = _transitionSequence.room1.Id;
            using (Context.Graph.Grid.PoolComponentsInChildren(false, out List<Room> rooms))
            foreach (Room room in rooms)
            {
                if (room.name.Contains(id))
                {
                    room.DestroyGO();
                    break;
                }
            }
        }

        #endregion Methods
        //--------------------------------------------------------------------------------------------------------------
    }
}
