/*
 * Builds the boss arena by attaching rooms from direction-specific pools to the first revealed
 * room, then marks one outer room for destruction, plays the strike and water effects, and removes
 * it. Each new room's direction comes from RotateCounterClockwise applied to the last room entry,
 * and the player-spawn and west rooms are placed first by Init. The state shared across methods
 * lives in context: the graph, the flow, saveable data and the pending delayed hits. Drop finds
 * its target through the delayed hit that PrepareDrop announced, so PrepareDrop must run first.
 * After every change, the node ranges of the droppable rooms are rebuilt for the view.
 */
namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    using System.Collections;
    using System.Collections.Generic;
    using Rentetor.Helpers.Coroutines;
    using Rentetor.MetalSlug.Fx;
    using Rentetor.MetalSlug.LevelBuilding;
    using Rentetor.MetalSlug.Missions;
    using Rentetor.MetalSlug.Pathfinding;
    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.MetalSlug.TacticMap.Attack;
    using Rentetor.MetalSlug.Weapons;
    using Rentetor.Tools;
    using Rentetor.Tools.Audio;
    using UnityEngine;
    using static Rentetor.MetalSlug.TacticMap.TacticMapGraphExtensions;

    using Bounds = UnityEngine.Bounds;

    [System.Serializable]
    public class BsRoomSpawner
    {
        /// <summary>
        /// Only this pool's poolName is read; it is passed to ConnectRoom for the room that new
        /// rooms attach to.
        /// </summary>
        [Header("Room Pools")]
        [SerializeField]
        private MissionRoomPool _center;

        [SerializeField]
        private MissionRoomPool _playerSpawn;

        [SerializeField]
        private MissionRoomPool _west;

        [SerializeField]
        private MissionRoomPool _south;

        [SerializeField]
        private MissionRoomPool _east;

        [SerializeField]
        private MissionRoomPool _north;

        [Header("Weapons")]
        [SerializeField]
        private WeaponSheet _destroyRoomWeapon;

        [Header("Narration")]
        [SerializeField]
        private BossMargaretReaction _reaction;

        /// <summary>
        /// Holds one range per connected zone of each non-center room, rebuilt by SetNodeRanges.
        /// </summary>
        [Header("Room Drop View")]
        [SerializeField]
        private NodeRangeList _roomDropRanges;

        [SerializeField]
        private FxHandle _swapFx;

        [SerializeField]
        private bool _randomizeFxFlip;

        [SerializeField]
        private List<PoolSorting> _fxSorting;

        [SerializeField]
        private SAttackAnim _attack;

        [SerializeField]
        private AudioEvent _dropSfx;

        [SerializeField]
        private AudioEvent _attackSfx;

        /// <summary>
        /// Must be assigned before any coroutine runs; every method but TryGetRoomDrop dereferences
        /// it without a null check.
        /// </summary>
        internal BsContext context;

        public IEnumerator Init()
        {
            // The view scope wraps both spawns, so view updates are blocked until both rooms are
            // connected and the ranges are rebuilt.
            using (context.Graph.BlockViewScope())
            {
                yield return Spawn(_playerSpawn, EDirection.North, true);
                yield return Spawn(_west, EDirection.West, true);
                SetNodeRanges();
            }
        }

        public IEnumerator SpawnAndPrepareDrop()
        {
            EDirection direction = context.Graph.RevealedRoomsContext.Rooms.Last().direction.RotateCounterClockwise();
            yield return Spawn(direction);
            yield return PrepareDrop();
        }

        /// <summary>
        /// Does nothing while fewer than four rooms are revealed, because GetRoomToDrop returns
        /// null then.
        /// </summary>
        public IEnumerator PrepareDrop()
        {
            if (TryGetRoomToDrop(out var room))
            {
                // The target's id is written to saved data before the announcement runs.
                context.saveableData.roomToDropId = room.Id;
                yield return PrepareRoomToDrop(room, _destroyRoomWeapon);
            }
        }

        public IEnumerator PrepareRoomToDrop(TacticMapRoom room)
        {
            return PrepareRoomToDrop(room, _destroyRoomWeapon);
        }

        /// <summary>
        /// Tilts toward the room, announces a delayed hit of the weapon at the room's focus node,
        /// recenters on the mission center with a zero vector, then plays the narration reaction,
        /// in that order.
        /// </summary>
        public IEnumerator PrepareRoomToDrop(TacticMapRoom room, WeaponSheet weapon)
        {
            yield return context.flow.Tilt(room);
            Node focusNode = room.GetFocusNode(context.Graph);
            DelayedHit hit = context.GetDelayedHit(weapon, focusNode);
            yield return context.delayedHits.AnnounceDelayedHit(hit);
            yield return context.flow.FocusMissionCenter(default(Vector3));
            yield return context.MargaretReaction(_reaction);
        }

        public IEnumerator Drop()
        {
            // The saved id is cleared even when the drop later finds no target, because the target
            // comes from the pending delayed hits, not from this id.
            context.saveableData.roomToDropId = null;
            return Drop(_destroyRoomWeapon);
        }

        public IEnumerator Drop(WeaponSheet weapon)
        {
            // Ends silently when the weapon has no pending delayed hit or its pivot lies outside
            // every room.
            if (!TryGetTargettedRoom(weapon, out var room))
            {
                yield break;
            }
            yield return Drop(weapon, room);
        }

        public IEnumerator Drop(TacticMapRoom room)
        {
            return Drop(_destroyRoomWeapon, room);
        }

        public IEnumerator Drop(WeaponSheet weapon, TacticMapRoom room)
        {
            // The delayed hits of this weapon are cleared before the camera moves, so the
            // announced hit does not stay pending after the drop.
            context.ClearDelayedHits(weapon, true);
            yield return context.flow.FocusRoom(room);

            yield return Attack(room);
            // The water effect runs in parallel and is awaited only after the room is removed; the
            // one-frame wait below lets it start first.
            WaitForRentetorCoroutine fx = CoroutineHelper.StartCoroutine(WaterFx(room));

            yield return null;

            // The room's nodes are pooled before RemoveRoom, so the list of former nodes is still
            // there for ReplaceBodies and is released only after the ranges are rebuilt.
            using (room.PoolNodes(out List<Node> nodes))
            {
                context.flow.RemoveRoom(room, true);
                yield return fx;
                yield return BossAttackHelper.ReplaceBodies(context, nodes);
                SetNodeRanges();
            }
        }

        /// <summary>
        /// Gives the turns left before a room drops, based on its index in context.Rooms. Index 0
        /// and rooms not in the list (index -1) fail. With more than three rooms the formula is 1 +
        /// (index - 1) * 2, so indexes 1, 2 and 3 give 1, 3 and 5. With three or fewer it is index
        /// * 2, so indexes 1 and 2 give 2 and 4.
        /// </summary>
        public bool TryGetRoomDrop(NodeRange nodes, out int remainingTurns)
        {
            remainingTurns = 0;
            if (context == null || nodes.IsNullOrEmpty())
            {
                return false;
            }
            Node first = nodes[0];
            TacticMapRoom room = context.Graph.GetNodeRoom(first);
            if (room.IsNull())
            {
                return false;
            }
            int index = context.Rooms.IndexOf(room);
            if (index <= 0)
            {
                return false;
            }
            if (context.Rooms.Count > 3)
            {
                remainingTurns = 1 + (index - 1) * 2;
            }
            else 
            {
                remainingTurns = index * 2;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the range list from scratch and skips index 0. Each connected zone of a room's
        /// nodes becomes its own NodeRange, so a room split in two yields two ranges. ForceUpdate
        /// runs once at the end, after all ranges are added.
        /// </summary>
        public void SetNodeRanges()
        {
            var list = _roomDropRanges.GetValue;
            list.FreeAndClear();
            for (int i = 1; i < context.Rooms.Count; i++)
            {
                TacticMapRoom room = context.Rooms[i];
                using (room.PoolNodes(out List<Node> allNodes))
                {
                    using (allNodes.PoolZones(out var zones))
                    {
                        foreach (PoolableList<Node> zone in zones)
                        {
                            NodeRange range = NodeRange.Get();
                            range.Synchronize(zone.List);
                            range.CallUpdateCallback();
                            list.Add(range);
                        }
                        // The zone lists are freed before the zone pool is disposed.
                        zones.FreeAndClear();
                    }
                }
            }
            _roomDropRanges.ForceUpdate();
        }

        private IEnumerator Spawn(MissionRoomPool pool, EDirection direction, bool dropTilemaps)
        {
            // The static water-effect flag is on only while this connection runs and is switched
            // off afterward.
            RoomReveal.UseWaterFx = true;
            // The pick is reset before GetRandom on every spawn.
            pool.ResetPick();
            var room = pool.GetRandom();
            // Rooms always attach to revealed room 0, the same room that GetRoomToDrop skips.
            var centerRoom = context.Graph.RevealedRoomsContext.RevealedRooms[0];
            string poolName = _center.poolName;
            yield return context.flow.ConnectRoom(centerRoom, poolName, room, direction, dropTilemaps, false, false);
            RoomReveal.UseWaterFx = false;
            SetNodeRanges();
        }

        /// <summary>
        /// For a direction without a pool this returns null, and yielding it waits one frame with
        /// nothing spawned.
        /// </summary>
        private IEnumerator Spawn(EDirection direction)
        {
            var pool = GetPool(direction);
            if (pool.IsNotNull())
            {
                return Spawn(pool, direction, true);
            }
            return null;
        }

        private MissionRoomPool GetPool(EDirection direction)
        {
            switch (direction)
            {
                default: return null;
                case EDirection.North: return _north;
                case EDirection.East: return _east;
                case EDirection.South: return _south;
                case EDirection.West: return _west;
            }
        }

        /// <summary>
        /// Takes revealed room 1, the earliest after room 0, but only once at least four rooms are
        /// revealed.
        /// </summary>
        private TacticMapRoom GetRoomToDrop()
        {
            var revealedRooms = context.Graph.RevealedRoomsContext.RevealedRooms;
            if (revealedRooms.Count < 4)
            {
                return null;
            }
            return revealedRooms.SafeGet(1);
        }

        private bool TryGetRoomToDrop(out TacticMapRoom room)
        {
            room = GetRoomToDrop();
            return room.IsNotNull();
        }

        /// <summary>
        /// Only the first delayed hit's pivot is used. It is copied out before the pool is
        /// disposed, and only then looked up in the graph.
        /// </summary>
        private bool TryGetTargettedRoom(WeaponSheet weapon, out TacticMapRoom room)
        {
            room = null;
            Node pivot;
            using (context.PoolDelayedHits(weapon, out var delayedHits))
            {
                if (delayedHits.IsNullOrEmpty())
                {
                    return false;
                }
                pivot = delayedHits[0].pivot;
            }
            if (pivot != null)
            {
                room = context.Graph.GetNodeRoom(pivot);
            }
            return room.IsNotNull();
        }

        /// <summary>
        /// Shadows turn off and the drop sound plays at the node barycentre before the effects
        /// start; they are not turned back on here.
        /// </summary>
        private IEnumerator WaterFx(TacticMapRoom room)
        {
            var sorting = GetSorting(room);
            using (room.PoolNodes(out var allNodes))
            {
                using (PoolPositions(sorting, allNodes, out var positions))
                {
                    room.SetShadows(false);
                    context.Play(_dropSfx, allNodes.Barycentre());
                    yield return PlayFxs(sorting, positions);
                    
                }
            }
        }

        /// <summary>
        /// Matches the pool of the room's entry direction against the sorting entries and falls
        /// back to the first entry when the room has no entry or no match.
        /// </summary>
        private PoolSorting GetSorting(TacticMapRoom room)
        {
            if (context.Graph.RevealedRoomsContext.TryGetEntry(room, out var entry))
            {
                var pool = GetPool(entry.direction);
                foreach (var sorting in _fxSorting)
                {
                    if (sorting.pool == pool)
                    {
                        return sorting;
                    }
                }
            }
            return _fxSorting.SafeGet(0);
        }

        /// <summary>
        /// Covers the room's bounds grown by the sorting offsets, with both ends included. For
        /// example, x from 2 to 4 with offsets -1 and +1 gives columns 1 to 5. The positions of
        /// active nodes are then added, and duplicates are skipped. The caller owns the returned
        /// handle and must dispose it to release the positions.
        /// </summary>
        private PoolableList<Vector3> PoolPositions(PoolSorting sorting, List<Node> allNodes, out List<Vector3> positions)
        {
            var poolablePositions = PoolableList<Vector3>.Pool(out positions);
            BoundsInt bounds = allNodes.GetBounds(true);
            bounds.min += sorting.boundsMinOffset.Convert3D();
            bounds.max += sorting.boundsMaxOffset.Convert3D();

            for (int x = bounds.xMin; x <= bounds.xMax; x++)
            {
                for (int y = bounds.yMin; y <= bounds.yMax; y++)
                {
                    Vector3Int coordinates = new Vector3Int(x, y, 0);
                    Vector3 position = context.Graph.GetNodeGroundPositionForCoordinates(coordinates);
                    positions.AddNotNullNoDuplicate(position);
                }
            }

            foreach (var node in allNodes)
            {
                if (!node.Deactivated)
                {
                    positions.AddNotNullNoDuplicate(node.Position);
                }
            }

            return poolablePositions;
        }

        /// <summary>
        /// The flip stays false unless randomization is on. One effect is created per position, and
        /// all of them play in parallel before the coroutine ends.
        /// </summary>
        private IEnumerator PlayFxs(PoolSorting sorting, List<Vector3> positions)
        {
            using (PoolableList<FxConfig>.Pool(out List<FxConfig> fxs))
            {
                int sortingOrder = sorting.sortingOrder;
                string sortingLayer = sorting.sortingLayer;
                bool flip = false;
                foreach (var position in positions)
                {
                    if (_randomizeFxFlip)
                    {
                        flip = RandomHelper.FlipCoin();
                    }
                    fxs.Add(_swapFx.Get(position, flip, sortingOrder, sortingLayer));
                }
                yield return CoroutineHelper.StartCoroutine(FxPlayer.PlayParallel(fxs));
                fxs.FreeAndClear();
            }
        }

        /// <summary>
        /// The attack animation is started but not awaited. After the configured frames, the strike
        /// effect plays at the room's barycentre one sorting order above the water effects, and
        /// then the coroutine blocks for fxBlockingFrames.
        /// </summary>
        private IEnumerator Attack(TacticMapRoom room)
        {
            PoolSorting sorting = GetSorting(room);
            context.PlayCurrentPosition(_attackSfx);
            CoroutineHelper.StartCoroutine(context.PlayAnim("attack", null));
            yield return Tick.WaitForFrames(_attack.framesBetweenAttackAndFx);
            using (room.PoolNodes(out List<Node> nodes))
            {
                Vector3 center = nodes.Barycentre();
                CoroutineHelper.StartCoroutine(FxPlayer.Play(_attack.fx.Get(center, false, sorting.sortingOrder + 1, sorting.sortingLayer)));
                yield return Tick.WaitForFrames(_attack.fxBlockingFrames);
            }
        }

        /// <summary>
        /// Keeps spawning until five rooms are revealed, one room per pass in rotated directions.
        /// </summary>
        public IEnumerator SpawnAllRooms()
        {
            while (context.Graph.RevealedRoomsContext.RevealedRooms.Count < 5)
            {
                EDirection direction = context.Graph.RevealedRoomsContext.Rooms.Last().direction.RotateCounterClockwise();
                yield return Spawn(direction);
            }
        }

        /// <summary>
        /// Plays the drop visuals without removing anything: the room and its units are hidden
        /// while the water effect runs, then shown again with shadows restored.
        /// </summary>
        public IEnumerator SimulateDrop(TacticMapRoom room)
        {
            using (context.Graph.PoolUnitsInRoom(room, out var units))
            {
                yield return Attack(room);
                var fx = CoroutineHelper.StartCoroutine(WaterFx(room));
                yield return null;
                room.Hide();
                units.ForEach(u => u.View.Hide());
                yield return fx;
                room.Show(true);
                room.SetShadows(true);
                units.ForEach(u => u.View.Show());
            }
        }

        /// <summary>
        /// Runs four spawn, mark and drop cycles in a row.
        /// </summary>
        public IEnumerator FullCircle()
        {
            for (int i = 0; i < 4; i++)
            {
                yield return SpawnAndPrepareDrop();
                yield return Drop();
            }
        }

        /// <summary>
        /// Holds per-pool effect settings: the bounds padding for water positions and the sorting
        /// used by the water and strike effects.
        /// </summary>
        [System.Serializable]
        private struct PoolSorting
        {
            public MissionRoomPool pool;
            public Vector2Int boundsMinOffset;
            public Vector2Int boundsMaxOffset;
            public int sortingOrder;
            public string sortingLayer;

            private IEnumerable<string> GetLayers()
            {
                foreach (var layer in SortingLayer.layers)
                {
                    yield return layer.name;
                }
            }
        }

        /// <summary>
        /// Frame timings for the strike: frames from animation start until the effect, and frames
        /// the effect blocks the sequence.
        /// </summary>
        [System.Serializable]
        private struct SAttackAnim
        {
            public int framesBetweenAttackAndFx;
            public FxHandle fx;
            public int fxBlockingFrames;
        }
    }
}
