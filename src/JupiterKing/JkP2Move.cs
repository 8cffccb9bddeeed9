/*
 * Runs the boss's second-phase movement over a chain of revealed rooms. A room whose id is in the
 * lava or boss pool counts as lava, and every other revealed room counts as a platform. The boss
 * alternates a Top move with a side move whose direction flips each time, and the last two
 * directions are kept in Context.saveableData.p2Move. Each Top move stomps, drops the first
 * platform into lava with effects that kill the units on it, and spawns a new lava room. Init
 * builds the starting rooms once, and TrySetupDelayedHit announces the next drop. TryMoveAttack
 * sets movedAtTurnStart, so the next Move spawns a platform instead of moving, then clears the
 * flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.ModuleSystem;
using Rentetor.Tools.ResourceHandling;
using Rentetor.Tools.VariableFixing;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    [Serializable]
    public class JkP2Move : JkMove
    {
        #region INSPECTOR FIELDS

        /// <summary>
        /// Speed passed to MoveTo for Left and Right moves.
        /// </summary>
        [SerializeField] private float _sideMoveSpeed = 1;
        /// <summary>
        /// Speed for Top and Bottom moves and for GoToSpawnPoint.
        /// </summary>
        [SerializeField] private float _forwardMoveSpeed = 2;
        /// <summary>
        /// Prefix of the stomp animation; the boss's orientation string is appended to it before
        /// playing.
        /// </summary>
        [SerializeField] private string _stompAnim = "stomp";
        /// <summary>
        /// Frames the stomp animation runs before the first platform is dropped, so the drop lines
        /// up with the animation.
        /// </summary>
        [SerializeField] private int _framesBeforeDropRoom = 10;
        /// <summary>
        /// Weapon sheet that keys the delayed hit warning of the platform drop, and also picks the
        /// dummy that announces it.
        /// </summary>
        [SerializeField] private WeaponSheet _destroyRoom;
        /// <summary>
        /// Kind of special spawn point the boss may move between.
        /// </summary>
        [SerializeField] private SpecialSpawnData _specialSpawnType;
        /// <summary>
        /// Frames after a move starts before the move sound loop waits out its first repeat delay.
        /// </summary>
        [SerializeField] private int _moveAudioFramesStartDelay = 4;
        [SerializeField] private int _moveAudioFramesRepeatDelay = 4;
        /// <summary>
        /// Pools that mark a room as lava in IsLava; the boss pool also seeds the chain in Init.
        /// </summary>
        [SerializeField] private MissionRoomPool _bossPool;
        [SerializeField] private MissionRoomPool _lavaPool;
        [SerializeField] private MissionRoomPool _playerSpawnPool;
        [SerializeField] private MissionRoomPool _standardPool;
        /// <summary>
        /// Case-insensitive substring of tilemap names that BreakRoom hides.
        /// </summary>
        [SerializeField] private string _hideOnBreak = "break";
        /// <summary>
        /// Case-insensitive substring of tilemap names that HideBorders hides.
        /// </summary>
        [SerializeField] private string _hideOnReveal = "border";
        [SerializeField] private int _sortingOrder = 1;
        [Header("Individual room pools")]
        [SerializeField] private List<JupiterKingRoomPool> _platformRoomPools;
        [SerializeField] private AudioEvent _moveSfx;
        [SerializeField] private FxHandle _swapFx;
        [SerializeField] private bool _randomizeFxFlip;
        /// <summary>
        /// Added to the node bounds in PoolPositions to grow or shrink the area covered by lava
        /// effects.
        /// </summary>
        [SerializeField] private Vector2Int _boundsMinOffset;
        [SerializeField] private Vector2Int _boundsMaxOffset;
        [SerializeField] public AudioEvent _lavaSfx;
        
        [SerializeField] private string _fxLayer;

        #endregion
        
        /// <summary>
        /// Builds the starting rooms once per context, guarded by p2Initialized. Without a phase 1
        /// transition the boss is shown and room 1 is spawned first; with one, the boss stays
        /// hidden. Three spawns then chain upward: a player spawn room above the boss room, a
        /// platform above that, and a second platform. rooms.Last() is read again before each spawn
        /// so each link can chain from the room added by the previous one. The last step may queue
        /// the first drop warning.
        /// </summary>
        public IEnumerator Init()
        {
            if (Context.p2Initialized)
            {
                yield break;
            }
            
            if (!Context.p1ToP2Transition)
            {
                Context.jkP2.Show();
                yield return Context.jkP1Controller.SpawnRoom1();
            }
            else
            {
                Context.jkP2.Hide();
            }
            
            Context.p2Initialized = true;
            Context.jkP2.JkView.SetSortingOrder(_sortingOrder);
            List<TacticMapRoom> rooms = Context.Graph.RevealedRoomsContext.RevealedRooms;
            yield return Spawn(rooms.Last(), _bossPool, _playerSpawnPool, EDirection.Top, false);
            // Takes the last room's own connection pool if it lists a non-empty one, otherwise the
            // standard pool.
            MissionRoomPool firstRoomPool = TryGetEligibleP2Connections(rooms.Last().Id, _platformRoomPools, out MissionRoomPool pool) ? pool : _standardPool;
            yield return Spawn(rooms.Last(), _playerSpawnPool, firstRoomPool, EDirection.Top, false);
            MissionRoomPool secondRoomPool = TryGetEligibleP2Connections(rooms.Last().Id, _platformRoomPools, out MissionRoomPool pool2) ? pool2 : _standardPool;
            yield return Spawn(rooms.Last(), _standardPool, secondRoomPool, EDirection.Top, false);
            yield return TrySetupDelayedHit();
        }

        /// <summary>
        /// Announces the next platform drop as a delayed hit on every node of the first platform.
        /// It does nothing when a hit for _destroyRoom is already queued, which keeps the warning
        /// from doubling. It also does nothing when the next move is sideways, since only Top moves
        /// drop a platform.
        /// </summary>
        public IEnumerator TrySetupDelayedHit()
        {
            if (Context.HasDelayedHits(_destroyRoom))
            {
                yield break;
            }
            
            GetDirections(out EDirection next, out EDirection latest);
            if (next != EDirection.Top)
            {
                yield break;
            }

            TacticMapRoom firstPlatform = FirstPlatform();
            using (firstPlatform.PoolNodes(out List<Node> allNodes))
            {
                CharacterInstance dummy = Context.GetDummy(_destroyRoom);
                // SafeGet(0) suggests an empty node list is tolerated here; the hit still covers
                // allNodes.
                Node target = allNodes.SafeGet(0);
                DelayedHit delayedHit = DelayedHit.Pool(dummy, target, target, EDirection.Right, allNodes, _destroyRoom);
                yield return Context.delayedHits.AnnounceDelayedHit(delayedHit);
                if (!Context.p1ToP2Transition)
                {
                    BossMargaretReaction reaction = Context.margaretReactions.Phase2Move;
                    yield return Context.MargaretReaction(reaction);
                }
            }
        }

        /// <summary>
        /// Makes the boss's Top move part of its attack. Setting movedAtTurnStart afterwards makes
        /// the next Move call spawn a platform instead of moving a second time.
        /// </summary>
        public IEnumerator TryMoveAttack()
        {
            GetDirections(out EDirection next, out EDirection latest);
            if (next != EDirection.Top)
            {
                yield break;
            }

            yield return Move(next, latest);
            Context.saveableData.p2Move.movedAtTurnStart = true;
        }

        /// <summary>
        /// Starts the lava effect without waiting, then waits one frame before changing the room.
        /// It then hides the platform fully when destroy is true, or only its break tilemaps
        /// otherwise. It kills every unit on its nodes and clears its props. It waits for the
        /// effect, replaces bodies on those nodes, and finally removes the room from the flow.
        /// </summary>
        public IEnumerator DropRoomInLava(TacticMapRoom platform, bool destroy)
        {
            WaitForRentetorCoroutine fx = CoroutineHelper.StartCoroutine(LavaFx(platform));
            yield return null;
            using (platform.PoolNodes(out List<Node> allNodes))
            using (Context.Graph.PoolUnitsOnNodes(allNodes, out List<CharacterInstance> allUnits))
            {
                if (destroy)
                {
                    platform.SafeSetGameobjectActive(false);
                }
                else
                {
                    BreakRoom(platform);
                }

                allUnits.KillAllImmediate(false);
                Context.Graph.DeactivatePropsInRoom(platform);
                yield return fx;
                yield return BossAttackHelper.ReplaceBodies(Context, allNodes);
                Context.flow.RemoveRoom(platform, destroy);
            }
        }

        /// <summary>
        /// Same steps as DropRoomInLava, but bodies are not replaced and the room stays in the
        /// flow.
        /// </summary>
        public IEnumerator RoomLavaFxKillAll(TacticMapRoom platform, bool destroy)
        {
            WaitForRentetorCoroutine fx = CoroutineHelper.StartCoroutine(LavaFx(platform));
            yield return null;
            using (platform.PoolNodes(out List<Node> allNodes))
            using (Context.Graph.PoolUnitsOnNodes(allNodes, out List<CharacterInstance> allUnits))
            {
                if (destroy)
                {
                    platform.SafeSetGameobjectActive(false);
                }
                else
                {
                    BreakRoom(platform);
                }

                allUnits.KillAllImmediate(false);
                Context.Graph.DeactivatePropsInRoom(platform);
                yield return fx;
            }
        }

        public IEnumerator GoToSpawnPoint()
        {
            // Returns GoToTarget directly instead of iterating, so nothing runs until the caller
            // enumerates it.
            return GoToTarget(Context.CurrentNode, _forwardMoveSpeed);
        }

        /// <summary>
        /// Hides the border tilemaps on every room except the last in Context.Rooms, then respawns
        /// room 1.
        /// </summary>
        public IEnumerator Restore()
        {
            for (int i = 0; i < Context.Rooms.Count - 1; i++)
            {
                HideBorders(Context.Rooms[i]);
            }
            yield return Context.jkP1Controller.SpawnRoom1();
        }
        
        #region PRIVATE
        
        /// <summary>
        /// Moves along the alternating pattern unless TryMoveAttack already moved this turn; in
        /// that case it adds the next platform instead. The flag is cleared either way so the next
        /// turn starts fresh.
        /// </summary>
        public override IEnumerator Move()
        {
            if (!Context.saveableData.p2Move.movedAtTurnStart)
            {
                GetDirections(out EDirection next, out EDirection latest);
                yield return Move(next, latest);
            }
            else
            {
                yield return SpawnNextPlatform();
            }
            
            Context.saveableData.p2Move.movedAtTurnStart = false;
        }

        /// <summary>
        /// Offers one choice per direction that has an aligned spawn point, in the order Right,
        /// Top, Left, Bottom; directions without a target are left out.
        /// </summary>
        public override void FillMoveTargets(List<SMoveChoice> targets)
        {
            using (Context.Graph.PoolSpecialSpawnPoints(_specialSpawnType, true, out List<Node> allTargets))
            {
                AddTarget(EDirection.Right, targets);
                AddTarget(EDirection.Top, targets);
                AddTarget(EDirection.Left, targets);
                AddTarget(EDirection.Bottom, targets);
            }
        }

        private void AddTarget(EDirection direction, List<SMoveChoice> targets)
        {
            Node target = GetTarget(direction, out float speed);
            if (target != null)
            {
                // The lambda captures this call's target and speed, so each choice moves to the
                // node found when the list was filled.
                targets.Add(new SMoveChoice
                {
                    name = direction.ToString(),
                    perform = () => GoToTarget(target, speed)
                });
            }
        }

        /// <summary>
        /// Only a Top move stomps and drops a platform first. After the move, the saved pair
        /// shifts: next becomes the latest and the old latest becomes the penultimate, which
        /// GetDirections reads next time.
        /// </summary>
        private IEnumerator Move(EDirection next, EDirection latest)
        {
            if (next == EDirection.Top)
            {
                yield return BeforeMove(latest);
            }

            Node target = GetTarget(next, out float speed);
            yield return GoToTarget(target, speed);
            Context.saveableData.p2Move.latestDirection = next;
            Context.saveableData.p2Move.penultimateDirection = latest;
        }

        private IEnumerator BeforeMove(EDirection latestSideMove)
        {
            // The stomp animation runs alongside the drop. Its routine is collected and awaited
            // last, so this finishes only when both the animation and the drop are done.
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                string orientation = Context.jkP2.GetOrientation(latestSideMove);
                string anim = _stompAnim + orientation;
                // Clears pending delayed hits before the stomp, so the drop itself takes their
                // place.
                Context.ClearDelayedHits();
                CoroutineHelper.StartAndAddRoutine(Context.PlayAnim(anim), routines);
                
                yield return Tick.WaitForFrames(_framesBeforeDropRoom);
                yield return RemoveFirstPlatform();

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        /// <summary>
        /// Drops the first platform and grows the lava column by one room above the last lava room.
        /// The spawn reads the source pool from the lava room's own id: the lava pool if it is
        /// listed there, otherwise the boss pool, as for the bottom room. The platform object is
        /// destroyed only after the new room exists.
        /// </summary>
        private IEnumerator RemoveFirstPlatform()
        {
            Context.ClearDelayedHits(_destroyRoom, true);
            TacticMapRoom lava = LastLava();
            TacticMapRoom platform = FirstPlatform();
            yield return DropRoomInLava(platform, false);
            MissionRoomPool pool = _lavaPool.Contains(lava.Id) ? _lavaPool : _bossPool;
            yield return Spawn(lava, pool, _lavaPool, EDirection.Top, false);
            platform.DestroyGO();
        }

        /// <summary>
        /// Chains a new platform above the topmost platform, using the default Top direction with
        /// tilemap drop.
        /// </summary>
        private IEnumerator SpawnNextPlatform()
        {
            TacticMapRoom last = LastPlatform();
            MissionRoomPool lastRoomPool = TryGetEligibleP2Connections(last.Id, _platformRoomPools, out MissionRoomPool pool) ? pool : _standardPool;
            yield return Spawn(last, _standardPool, lastRoomPool);
        }

        /// <summary>
        /// Checks only the first pool whose base room id matches. If that pool's connections are
        /// empty it still fills the out value but returns false, so callers fall back to the
        /// standard pool. It returns false with null when no id matches.
        /// </summary>
        private bool TryGetEligibleP2Connections(string roomId, List<JupiterKingRoomPool> roomPools, out MissionRoomPool eligibleConnections)
        {
            foreach (JupiterKingRoomPool platformRoomPool in roomPools)
            {
                if (platformRoomPool.baseRoom.Id == roomId)
                {
                    eligibleConnections = platformRoomPool.eligibleConnections;
                    return !eligibleConnections.pool.IsNullOrEmpty();
                }
            }

            eligibleConnections = null;
            return false;
        }

        /// <summary>
        /// Turns the saved last two moves into the next move. For example, from None it gives Top,
        /// with Right as the prior side. After saving Top with penultimate Right, the next call
        /// gives Right reversed, with latest Top. After that side move it gives Top again. Top and
        /// side moves alternate, and each side move is the reverse of the one before.
        /// </summary>
        private void GetDirections(out EDirection next, out EDirection latest)
        {
            next = Context.saveableData.p2Move.latestDirection;
            latest = Context.saveableData.p2Move.penultimateDirection;
            switch (next)
            {
                case EDirection.Top:
                    next = latest.Reverse();
                    latest = EDirection.Top;
                    break;
                case EDirection.None:
                    next = EDirection.Top;
                    latest = EDirection.Right;
                    break;
                default:
                    latest = next;
                    next = EDirection.Top;
                    break;
            }
        }

        /// <summary>
        /// Picks the speed by axis, then returns the first spawn point aligned with the boss's
        /// current node in the asked direction. The order of the pooled list decides which point
        /// wins, and null means no spawn point lies that way.
        /// </summary>
        private Node GetTarget(EDirection direction, out float speed)
        {
            using (Context.Graph.PoolSpecialSpawnPoints(_specialSpawnType, true, out List<Node> allTargets))
            {
                if (direction is EDirection.Right or EDirection.Left)
                {
                    speed = _sideMoveSpeed;
                }
                else
                {
                    speed = _forwardMoveSpeed;
                }
                Node current = Context.jkP2.CurrentNode;
                foreach (Node target in allTargets)
                {
                    if (current.IsAligned(target) && current.DirectionToNotAligned(target) == direction)
                    {
                        return target;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Camera follow and move audio are scoped to the walk only. The sound loop never ends on
        /// its own, so it is stopped once MoveTo completes.
        /// </summary>
        private IEnumerator GoToTarget(Node target, float speed)
        {
            using (Context.flow.Camera.FollowTargetScope(Context.jkP2.transform))
            using (Context.MoveAudioScope())
            {
                WaitForRentetorCoroutine sfx = CoroutineHelper.StartCoroutine(MoveSfxLoop());
                yield return Context.jkP2.MoveTo(Context.Graph, target, speed);
                CoroutineHelper.SafeStopIfRunning(sfx);
            }
        }

        /// <summary>
        /// Fills audio parameters once, then plays the move sound after every repeat delay. With
        /// both delays at 4, the first sound plays at frame 8 and then every 4 frames, until
        /// GoToTarget stops it.
        /// </summary>
        private IEnumerator MoveSfxLoop()
        {
            yield return Tick.WaitForFrames(_moveAudioFramesStartDelay);
            using (PoolableDictionary<string, float>.Pool(out Dictionary<string, float> sfxParams))
            {
                BossInstance boss = Context.GetBoss();
                Context.controller.AudioParam.Fill(boss, sfxParams);
                while (true)
                {
                    yield return Tick.WaitForFrames(_moveAudioFramesRepeatDelay);
                    Context.Play(_moveSfx, boss.transform, sfxParams);
                }
            }
        }

        /// <summary>
        /// With tilemap drop, the source room's borders are hidden when the drop event fires, and
        /// the listener is removed after the base spawn. Without it, they are hidden at once.
        /// </summary>
        protected override IEnumerator Spawn(TacticMapRoom from, MissionRoomPool fromPool, MissionRoomPool pool, EDirection direction = EDirection.Top, bool dropTilemaps = true)
        {
            Action onDrop = null;
            if (dropTilemaps)
            {
                onDrop = () => HideBorders(from);
                RoomReveal.ListenTilemapDrop(onDrop, true);
            }
            else
            {
                HideBorders(from);
            }

            yield return base.Spawn(from, fromPool, pool, direction, dropTilemaps);
            if (dropTilemaps)
            {
                RoomReveal.ListenTilemapDrop(onDrop, false);
            }
        }

        /// <summary>
        /// Hides every tilemap of a tactic map room whose name contains _hideOnReveal.
        /// </summary>
        public void HideBorders(TacticMapRoom room)
        {
            foreach (RoomTilemap roomTilemap in room.Tilemaps)
            {
                if (roomTilemap.name.Contains(_hideOnReveal, StringComparison.OrdinalIgnoreCase))
                {
                    roomTilemap.SafeSetGameobjectActive(false);
                }
            }
        }

        /// <summary>
        /// Same as the overload above but for a Room, reading AllTilemaps.
        /// </summary>
        public void HideBorders(Room room)
        {
            foreach (RoomTilemap roomTilemap in room.AllTilemaps)
            {
                if (roomTilemap.name.Contains(_hideOnReveal, StringComparison.OrdinalIgnoreCase))
                {
                    roomTilemap.SafeSetGameobjectActive(false);
                }
            }
        }
        
        /// <summary>
        /// Lowest revealed non-lava room in list order, or null if every revealed room is lava.
        /// </summary>
        private TacticMapRoom FirstPlatform()
        {
            List<TacticMapRoom> rooms = Context.Graph.RevealedRoomsContext.RevealedRooms;
            int count = rooms.Count;
            for (int i = 0; i < count; i++)
            {
                if (!IsLava(rooms[i]))
                {
                    return rooms[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Scans from the end for the most recent lava room, or null if none.
        /// </summary>
        private TacticMapRoom LastLava()
        {
            List<TacticMapRoom> rooms = Context.Graph.RevealedRoomsContext.RevealedRooms;
            for (int i = rooms.Count - 1; i >= 0; i--)
            {
                if (IsLava(rooms[i]))
                {
                    return rooms[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Scans from the end for the most recent platform, the room new platforms chain from.
        /// </summary>
        private TacticMapRoom LastPlatform()
        {
            List<TacticMapRoom> rooms = Context.Graph.RevealedRoomsContext.RevealedRooms;
            for (int i = rooms.Count - 1; i >= 0; i--)
            {
                if (!IsLava(rooms[i]))
                {
                    return rooms[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The boss room counts as lava too, so it is never treated as a platform.
        /// </summary>
        public bool IsLava(TacticMapRoom room)
        {
            string id = room.Id;
            return _lavaPool.Contains(id) || _bossPool.Contains(id);
        }

        private IEnumerator LavaFx(TacticMapRoom room)
        {
            using (room.PoolNodes(out List<Node> roomNodes))
            using (PoolPositions(roomNodes, out List<Vector3> positions))
            {
                // Turns off the room's shadows before the effects play.
                room.SetShadows(false);
                yield return PlayFxs(positions);
            }
        }

        /// <summary>
        /// Returns the list scope, which the caller must dispose. Bounds loops include both xMax
        /// and yMax. For example, bounds (0,0)-(3,2) with offsets (-1,-1) and (1,0) give x from -1
        /// to 4 and y from -1 to 2, which is 24 grid cells. Ground positions are added only once
        /// each.
        /// </summary>
        private PoolableList<Vector3> PoolPositions(List<Node> allNodes, out List<Vector3> positions)
        {
            PoolableList<Vector3> listScope = PoolableList<Vector3>.Pool(out positions);
            BoundsInt bounds = allNodes.GetBounds(true);
            bounds.min += _boundsMinOffset.Convert3D();
            bounds.max += _boundsMaxOffset.Convert3D();
            for (int x = bounds.xMin; x <= bounds.xMax; x++)
            {
                for (int y = bounds.yMin; y <= bounds.yMax; y++)
                {
                    Vector3Int coordinates = new Vector3Int(x, y, 0);
                    Vector3 position = Context.Graph.GetNodeGroundPositionForCoordinates(coordinates);
                    positions.AddNotNullNoDuplicate(position);
                }
            }

            return listScope;
        }

        /// <summary>
        /// Plays the lava sound once, builds one swap effect per position with the same slot and
        /// layer, and waits for all of them to play in parallel. Flip stays false unless
        /// _randomizeFxFlip draws a coin per effect.
        /// </summary>
        private IEnumerator PlayFxs(List<Vector3> positions)
        {
            using (PoolableList<FxConfig>.Pool(out List<FxConfig> fxConfigs))
            {
                Context.PlayCurrentPosition(_lavaSfx);
                int slot = 100;
                bool flipX = false;
                foreach (Vector3 position in positions)
                {
                    if (_randomizeFxFlip)
                    {
                        flipX = RandomHelper.FlipCoin();
                    }
                    fxConfigs.Add(_swapFx.Get(position, flipX, slot, _fxLayer));
                }
                yield return CoroutineHelper.StartCoroutine(FxPlayer.PlayParallel(fxConfigs));
                fxConfigs.FreeAndClear();
            }
        }

        /// <summary>
        /// Hides the tilemaps whose names contain _hideOnBreak, leaving the rest of the room
        /// visible.
        /// </summary>
        private void BreakRoom(TacticMapRoom room)
        {
            foreach (RoomTilemap roomTilemap in room.Tilemaps)
            {
                if (roomTilemap.name.Contains(_hideOnBreak, StringComparison.OrdinalIgnoreCase))
                {
                    roomTilemap.SafeSetGameobjectActive(false);
                }
            }
        }

        /// <summary>
        /// Yields the name of each sorting layer, in SortingLayer.layers order.
        /// </summary>
        private IEnumerable<string> GetLayers()
        {
            foreach (SortingLayer layer in SortingLayer.layers)
            {
                yield return layer.name;
            }
        }
        
        #region TEST

        /// <summary>
        /// Starts the lava effect on the first platform without waiting for it, and without killing
        /// units or removing the room.
        /// </summary>
        private void LavaFx()
        {
            TacticMapRoom firstPlatform = FirstPlatform();
            _ = CoroutineHelper.StartCoroutine(LavaFx(firstPlatform));
        }

        #endregion
        
        #endregion
    }
}
