/*
 * Swaps the boss arena for another room in the middle of a fight. Turn3_ReplaceRoom takes the
 * placed players off the grid, then ChangeRoom builds a room from the pool that the current room
 * does not belong to and focuses the camera. It then runs three coroutines side by side: the boss
 * dives and resurfaces, the camera shakes after a delay, and a sand effect covers the old room
 * while it is destroyed, the players are placed and the new room is shown. ReplaceRoom sets both
 * pools' Override so that a chosen room is used for one swap, then clears it again.
 */
#nullable enable
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Rendering;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    [System.Serializable]
    public class AnRoomSpawner
    {
        public AnContext context;

        [SerializeField] private FlowPostProcess _destroyRoomsPostProcess;
        [SerializeField] private MissionRoomPool _poolA;
        [SerializeField] private MissionRoomPool _poolB;
        [Header("Timing")]
        [SerializeField] private int _framesBeforeCamshake = 3;
        [SerializeField] private int _framesBeforeExit = 3;
        [SerializeField] private int _framesBeforeFx = 3;
        [Header("FX")]
        [SerializeField] private Vector3 _cameraOffset = Vector3.up;
        [SerializeField] private FxHandle _swapFx;
        [SerializeField] private string _fxLayer;
        [SerializeField] private bool _randomizeFxFlip;
        [Header("CamShake")]
        [SerializeField] private float _camShakeIntensity = 0.1f;
        [SerializeField] private float _camShakeDuration = 0.1f;
        [SerializeField] private CharacterVisibilityData _seeThrough;
        [SerializeField]
        private bool _shakeX;
        [SerializeField] private  bool _shakeY = true;
        [SerializeField] private bool _playOutFirstAnim;

        [SerializeField] private AudioEvent _sfxSwap;

        /// <summary>
        /// Yields the name of each sorting layer in the project, in the order Unity lists them.
        /// </summary>
        private IEnumerable<string> GetLayers()
        {
            foreach (SortingLayer layer in SortingLayer.layers)
            {
                yield return layer.name;
            }
        }
        
        
        /// <summary>
        /// The boss sinks into the sand, waits _framesBeforeExit frames, then comes up again on the
        /// new room's spawn point.
        /// </summary>
        private IEnumerator AeshiNeroAnim()
        {
            yield return context.instance.DiveInSand(context.tacticMap, true);
            yield return Tick.WaitForFrames(_framesBeforeExit);
            yield return ReplaceBoss();
        }
        
        /// <summary>
        /// The delay offsets the shake from the other coroutines that ChangeRoom starts in the same
        /// frame.
        /// </summary>
        private IEnumerator DoCamShake()
        {
            yield return Tick.WaitForFrames(_framesBeforeCamshake);
            yield return CamShake.Shake(_camShakeIntensity, _camShakeDuration, _shakeX, _shakeY);
        }
        
        private IEnumerator ReplaceBoss()
        {
            // The boss reappears on the last special spawn point and faces the map's focus node if
            // there is one.
            Node spawnNode;
            using (context.tacticMap.PoolSpecialSpawnPoints(out List<Node> spawnPoints))
            {
                // The node is read inside the using block because the list goes back to the pool
                // when the block ends.
                spawnNode = spawnPoints.Last();
            }
            Node? focusNode = context.tacticMap.GetFocusNode();
            EDirection spawnDir;
            if (focusNode != null && spawnNode != null)
                spawnDir = spawnNode.DirectionToNotAligned(focusNode);
            else
                spawnDir = IsCurrentRoomFromPoolB() ? EDirection.Left : EDirection.Right; // expect the player to go that way
            // HiddenOut gets the node and direction and plays an animation with them; otherwise
            // only the facing is set before ExitSand.
            if (_playOutFirstAnim)
            {
                yield return context.instance.HiddenOut(context.tacticMap, spawnNode, spawnDir);
            }
            else
            {
                context.instance.SetDirection(spawnDir);
            }


            yield return context.instance.ExitSand(context.tacticMap, spawnNode);
        }
        
        /// <summary>
        /// Index 0 of RevealedRooms is taken as the room being left and index 1 as the room being
        /// built. Effects spawn on every distinct position of an active node and play in parallel,
        /// and the room swap happens behind them.
        /// </summary>
        private IEnumerator SandFx(List<CharacterInstance> players)
        {
            using (context.tacticMap.PoolAllNodes(out List<Node> allNodes))
            {
                using (PoolableList<FxConfig>.Pool(
                           out List<FxConfig> fxs))
                {
                    using (PoolableList<Vector3>
                               .Pool(out List<Vector3> positions))
                    {
                        yield return Tick.WaitForFrames(_framesBeforeFx);
                        TacticMapRoom prevRoom = context.tacticMap.RevealedRoomsContext.RevealedRooms.SafeGet(0);
                        TacticMapRoom nextRoom = context.tacticMap.RevealedRoomsContext.RevealedRooms.SafeGet(1);
                        prevRoom.SetShadows(false);
                        // With _randomizeFxFlip off, flip stays false for every effect.
                        bool flip = false;

                        foreach (Node node in allNodes)
                        {
                            if (!node.Deactivated)
                                positions.AddNotNullNoDuplicate(node.Position);
                        }

                        foreach (Vector3 position in positions)
                        {
                            if (_randomizeFxFlip)
                            {
                                flip = RandomHelper.FlipCoin();
                            }
                            fxs.Add(_swapFx.Get(position, flip, layer:_fxLayer));
                        }

                        WaitForRentetorCoroutine routine = CoroutineHelper.StartCoroutine(FxPlayer.PlayParallel(fxs));
                        context.audioPlayer.SafePlay(_sfxSwap);
                        // One frame passes so that the effects are on screen before the old room
                        // is destroyed under them.
                        yield return null;

                        // Players are placed only after the old room is gone, so PoolPlayerSpawns
                        // works on the map without it.
                        context.tacticMapFactory.DestroyRoom(context.tacticMap, prevRoom);
                        ReplacePlayers(players);
                        nextRoom.Show(false);
                        // Shadows on the new room come back only after every effect has finished.
                        yield return routine;
                        nextRoom.SetShadows(true);
                        fxs.FreeAndClear();
                    }
                }
            }
        }

        /// <summary>
        /// Players are detached for the whole swap and their list is disposed before the post
        /// process runs.
        /// </summary>
        public IEnumerator Turn3_ReplaceRoom()
        {
            context.tacticMap.ClearAllView();
            using (PoolPlayersToReplace(out List<CharacterInstance> players))
            {
                yield return ChangeRoom(players);
            }

            yield return _destroyRoomsPostProcess.PostProcess();
            context.tacticMap.ClearView();
        }

        /// <summary>
        /// The caller owns the returned handle and must dispose it to give the list back. _poolA's
        /// rooms are added before _poolB's.
        /// </summary>
        public PoolableList<string> PoolRooms(out List<string> rooms)
        {
            PoolableList<string> ret = PoolableList<string>.Pool(out rooms);
            _poolA.FillRooms(rooms);
            _poolB.FillRooms(rooms);
            return ret;
        }

        /// <summary>
        /// While Override is set, each pool picks newRoom. Both are cleared once the full swap has
        /// finished.
        /// </summary>
        public IEnumerator ReplaceRoom(string newRoom)
        {
            _poolA.Override = newRoom;
            _poolB.Override = newRoom;
            yield return Turn3_ReplaceRoom();
            _poolA.Override = null;
            _poolB.Override = null;
        }

        /// <summary>
        /// The room at index 0 of RevealedRooms counts as current.
        /// </summary>
        private bool IsCurrentRoomFromPoolB()
        {
            string currentRoomId = context.tacticMap.RevealedRoomsContext.RevealedRooms.SafeGet(0).Id;
            return _poolB.Contains(currentRoomId);
        }

        private IEnumerator ChangeRoom(List<CharacterInstance> players)
        {
            _seeThrough.DisableSeeTroughCells();
            yield return SpawnNextRoom();
            using (PoolableList<WaitForRentetorCoroutine>
                       .Pool(out List<WaitForRentetorCoroutine> routines))
            {
                yield return context.flow.FocusMissionCenter( _cameraOffset);
                CoroutineHelper.StartAndAddRoutine(AeshiNeroAnim(), routines);
                CoroutineHelper.StartAndAddRoutine(DoCamShake(), routines);
                CoroutineHelper.StartAndAddRoutine(SandFx(players), routines);
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
            // Once the room has changed, the boss's node data is rebuilt against the graph.
            context.instance.ResetNodes(context.Graph);
            
        }

        private IEnumerator SpawnNextRoom()
        {
            // The pools alternate: a room from _poolB leads to _poolA, and any other room leads to
            // _poolB.
            MissionRoomPool pool = IsCurrentRoomFromPoolB() ? _poolA : _poolB;
            pool.ResetPick();
            RoomHandle newRoom = pool.GetRandom();

            yield return context.tacticMapFactory.ComputeDisjointedRoom
            (
                context.tacticMap,
                newRoom,
                default,
                false
            );
        }

        /// <summary>
        /// Only players standing on a node are taken. Setting their node to null frees the old
        /// room's cells before it is destroyed.
        /// </summary>
        private PoolableList<CharacterInstance> PoolPlayersToReplace(out List<CharacterInstance> players)
        {
            PoolableList<CharacterInstance> ret = PoolableList<CharacterInstance>.Pool(out players);
            foreach (CharacterInstance player in context.playerParty.AllInstances)
            {
                if (player.CurrentNode != null)
                {
                    players.Add(player);
                    player.SetNode(null);
                }
            }

            return ret;
        }

        /// <summary>
        /// The using statement covers the whole loop. Each player pops a random spawn, so no two
        /// players share one. If the spawns run out, PopRandom's result is null and that player is
        /// killed after an error is logged.
        /// </summary>
        private void ReplacePlayers(List<CharacterInstance> players)
        {
            using (context.tacticMap.PoolPlayerSpawns(out List<Node> spawnPoints))
            foreach (CharacterInstance player in players)
            {
                Node node = spawnPoints.PopRandom();
                player.SetNode(node);
                if (node == null)
                {
                    Debug.LogError($"Couldn't find a node for {player}!", context.controller);
                    player.KillImmediate(true);
                }
            }
        }
    }
}
