/*
 * Drives the third-phase movement of the jkP3 unit across the special spawn nodes of the tactic
 * map graph. It spawns the platform, boss and pod rooms into the graph. It maps each node and
 * facing to one of four positions, P1 to P4, and moves the unit there with a matching sorting
 * order. PoolPositions labels each spawn node with a position, PoolWeights scores that label
 * against the current position using _weights, and TryGetTarget draws one node at random from
 * those scores. Pooled lists and dictionaries are handed out as disposable handles, and callers in
 * this file release them with using.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    [Serializable]
    public class JkP3Move : JkMove
    {
        /// <summary>
        /// Chooses which special spawn points of the graph count as move targets; every target
        /// lookup, position label and facing in this class is read through it.
        /// </summary>
        [Header("Pick position"), SerializeField]
        private LevelBuilding.SpecialSpawnData _specialSpawnType;
        /// <summary>
        /// Holds one row per current position, giving the weight of moving to each of P1 to P4.
        /// GetWeight uses the first row whose position matches, so a later duplicate row is ignored
        /// and a missing row yields weight 0.
        /// </summary>
        [SerializeField]
        private List<PositionWeight> _weights;
        [Header("Sorting order"), SerializeField]
        private SortingOrder _p1Sorting;
        [SerializeField]
        private SortingOrder _p2Sorting;
        [SerializeField]
        private SortingOrder _p3Sorting;
        [SerializeField]
        private SortingOrder _p4Sorting;
        /// <summary>
        /// Passed to MoveTo for animated moves only; GoInstant and MoveInstant ignore it.
        /// </summary>
        [SerializeField]
        private float _speed = 5f;
        /// <summary>
        /// GetPosition treats any node in a _jk1 room as P1 and any node in a _jk4 room as P4.
        /// </summary>
        [SerializeField]
        private MissionRoomPool _jk1;
        [SerializeField]
        private MissionRoomPool _jk23;
        [SerializeField]
        private MissionRoomPool _jk4;

        /// <summary>
        /// A pod standing in a _podX room looks for targets to the RIGHT, and any other pod looks
        /// DOWN.
        /// </summary>
        [SerializeField]
        private MissionRoomPool _podX;
        [SerializeField]
        private MissionRoomPool _podY;

        /// <summary>
        /// Platform rooms 1 to 3, selected by index through GetPlatformPool.
        /// </summary>
        [SerializeField]
        private MissionRoomPool _platform;
        [SerializeField]
        private MissionRoomPool _platform2;
        [SerializeField]
        private MissionRoomPool _platform3;

        [Header("Individual Room pools")]
        [SerializeField]
        private List<JupiterKingRoomPool> _platform1RoomPools;
        [SerializeField]
        private List<JupiterKingRoomPool> _platform3RoomPools;
        [SerializeField]
        private List<JupiterKingRoomPool> _platform2RoomPools;

        public float Speed => _speed;

        /// <summary>
        /// Builds the layout as a chain of awaited coroutine steps, each Spawn finishing before the
        /// next line runs. rooms.Last() is read again after each step rather than cached, so p1, p2
        /// and p3 are each taken from the list as it stands at that point. Pods are spawned last,
        /// attached to the platform rooms found earlier.
        /// </summary>
        public IEnumerator Init()
        {
            Context.jkP3.SetDirection(EDirection.LEFT);
            Context.jkP3.ResetNodes(Context.Graph);

            var rooms = Context.Graph.RevealedRoomsContext.RevealedRooms;

            var jk1 = rooms[0];
            yield return Spawn(jk1, _jk1, _platform, EDirection.LEFT);

            var p1 = rooms.Last();
            yield return Spawn(p1, _platform, _jk23, EDirection.RIGHT);

            // The eligible-room list exists only inside this using block, so the Spawn that reads
            // it is awaited inside the block, before the pooled list is released.
            using (var connections = PoolEligibleP1P3Connections(p1.Id,
                       _platform1RoomPools,
                       _platform2,
                       _platform2,
                       out var eligibleRooms))
            {
                yield return Spawn(p1,
                    _platform,
                    eligibleRooms,
                    EDirection.LEFT,
                    false);
            }

            var p2 = rooms.Last();

            using (var connections = PoolEligibleP1P3Connections(p2.Id,
                       _platform2RoomPools,
                       _platform3,
                       _platform3,
                       out var eligibleRooms))
            {
                yield return Spawn(p2,
                    _platform2,
                    eligibleRooms,
                    EDirection.RIGHT);
            }

            var p3 = rooms.Last();
            yield return Spawn(p3, _platform3, _jk4, EDirection.RIGHT);

            //pods
            yield return Spawn(p1, _platform, _podX, EDirection.UP);
            yield return Spawn(p2, _platform2, _podX, EDirection.UP);
            yield return Spawn(p2, _platform2, _podY, EDirection.LEFT);
            yield return Spawn(p3, _platform3, _podY, EDirection.LEFT);
        }

        /// <summary>
        /// Respawns platform 1, 2 or 3 by index, and any other value takes the case 1 path. Each
        /// case finds its anchor rooms from the pools and awaits Context.Spawn with true as the
        /// last argument. The found rooms are used without checking the TryFindRoomFromPool result,
        /// so the pools it reads must already have rooms in the graph.
        /// </summary>
        public IEnumerator SpawnMissingPlatform(int platform, TacticMapRoom room)
        {
            switch (platform)
            {
                case 1:
                default:
                    Context.Graph.TryFindRoomFromPool(_jk1, out var p1);
                    Context.Graph.TryFindRoomFromPool(_platform2, out var p2);

                    using (PoolEligibleP1P3Connections(p2.Id,
                               _platform2RoomPools,
                               _platform,
                               _platform,
                               out var eligibleRooms))
                    {
                        yield return Context.Spawn(p1,
                            _jk1,
                            eligibleRooms,
                            EDirection.LEFT,
                            true);
                    }

                    break;

                case 2:
                    Context.Graph.TryFindRoomFromPool(_platform, out p1);
                    Context.Graph.TryFindRoomFromPool(_platform3, out p2);

                    // Case 2 passes both the platform 1 room and the platform 3 room, each with
                    // its own individual room pools.
                    using (PoolEligibleP1P3Connections(p1.Id,
                               _platform1RoomPools,
                               p2.Id,
                               _platform3RoomPools,
                               _platform2,
                               out var eligibleRooms))
                    {
                        yield return Context.Spawn(p1, _platform, eligibleRooms, EDirection.LEFT, true);
                    }

                    break;
                case 3:
                    Context.Graph.TryFindRoomFromPool(_platform2, out p1);

                    using (PoolEligibleP1P3Connections(p1.Id,
                               _platform2RoomPools,
                               _platform3,
                               _platform3,
                               out var eligibleRooms))
                    {
                        yield return Context.Spawn(p1,
                            _platform2,
                            eligibleRooms,
                            EDirection.RIGHT,
                            true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Recomputed from the current node and direction on every read.
        /// </summary>
        public EJkP3Position Position => GetPosition(Context.CurrentNode, Context.CurrentDirection);

        public SortingOrder GetSortingOrder()
        {
            return GetSortingOrder(Position);
        }
        
        /// <summary>
        /// Rents a pooled node list and fills it with the nodes of the given platform's room; the
        /// list stays empty if that room is not in the graph. The caller disposes the returned
        /// handle to give the list back.
        /// </summary>
        public PoolableList<Node> PoolPlatformNodes(int platform, out List<Node> nodes)
        {
            var output = PoolableList<Node>.Pool(out nodes);
            FillPlatformNodes(platform, nodes);
            return output;
        }

        public void FillPlatformNodes(int platform, List<Node> nodes)
        {
            var platformPool = GetPlatformPool(platform);
            if (Context.Graph.TryFindRoomFromPool(platformPool, out var room))
            {
                room.FillNodesInRoom(nodes);
            }
        }

        /// <summary>
        /// Maps 1 to 3 to the platform pools; any other index, including 0, falls back to platform
        /// 1.
        /// </summary>
        public MissionRoomPool GetPlatformPool(int platform)
        {
            return platform switch
            {
                1 => _platform,
                2 => _platform2,
                3 => _platform3,
                _ => _platform
            };
        }

        /// <summary>
        /// Collects the nodes of all three platform rooms into one list in the order 1, 2, 3,
        /// skipping any platform whose room is not found.
        /// </summary>
        public PoolableList<Node> PoolAllPlatformNodes(out List<Node> nodes)
        {
            var output = PoolableList<Node>.Pool(out nodes);

            if (Context.Graph.TryFindRoomFromPool(_platform, out var platform))
            {
                platform.FillNodesInRoom(nodes);
            }

            if (Context.Graph.TryFindRoomFromPool(_platform2, out var platform2))
            {
                platform2.FillNodesInRoom(nodes);
            }

            if (Context.Graph.TryFindRoomFromPool(_platform3, out var platform3))
            {
                platform3.FillNodesInRoom(nodes);
            }

            return output;
        }

        /// <summary>
        /// Gathers the rooms of both pod pools and keeps only those that hold no units.
        /// </summary>
        public PoolableList<TacticMapRoom> PoolEmptyPodRooms(out List<TacticMapRoom> rooms)
        {
            var output = Context.Graph.PoolRoomsFromPool(_podX, out rooms);
            Context.Graph.FillRoomsFromPool(_podY, rooms);

            // Iterates backwards so that RemoveAt does not shift entries that are still to be
            // checked.
            for (var i = rooms.Count - 1; i >= 0; i--)
            {
                if (Context.Graph.CountUnitsInRoom(rooms[i]) > 0)
                {
                    rooms.RemoveAt(i);
                }
            }

            return output;
        }

        /// <summary>
        /// Finds the nodes a pod can target. It first keeps the nodes of the pod's own room that
        /// lie within its movement points, then takes their neighbours in the direction set by the
        /// pod's pool.
        /// </summary>
        public PoolableDictionary<Node, Node> PoolPodTargetCandidates(CharacterInstance pod, out Dictionary<Node, Node> candidates)
        {
            var podRoom = Context.Graph.GetEntityRoom(pod);
            var direction = _podX.Contains(podRoom.Id) ? EDirection.RIGHT : EDirection.DOWN;

            // A pod that cannot move gets 0 points, so only nodes at distance 0 from it survive
            // the filter.
            var movementPoints = pod.CanMoveSelf() ? pod.MovementPoints : 0;
            using (podRoom.PoolNodes(out var nodes))
            {
                for (var i = nodes.Count - 1; i >= 0; i--)
                {
                    if (pod.Distance(nodes[i]) > movementPoints)
                    {
                        nodes.RemoveAt(i);
                    }
                }

                // The candidates dictionary comes from its own pool and outlives this block; only
                // the filtered node list is released on return.
                return Context.Graph.PoolNeighbours(nodes, direction, out candidates);                
            }
        }

        /// <summary>
        /// Places the unit at once on the spawn node labelled with the given position, with no
        /// animation. It does nothing if no node carries that label, and a node missing from the
        /// direction map faces LEFT.
        /// </summary>
        public void GoInstant(EJkP3Position position)
        {
            using (PoolPositions(out var positions))
            using (Context.Graph.PoolSpecialSpawnPointDirections(_specialSpawnType, true, out var directions))
            {
                if (!positions.TryGetKeyWithValue(position, out var target))
                {
                    return;
                }

                var sorting = GetSortingOrder(position);
                var direction = directions.GetValueOrDefault(target, EDirection.LEFT);
                
                Context.jkP3.MoveImmediate(target, direction, Context.Graph);
                Context.jkP3.SetSorting(sorting);
            }
        }

        /// <summary>
        /// Draws a weighted random target as Move does, but places the unit there immediately and
        /// sets its sorting order directly.
        /// </summary>
        public void MoveInstant()
        {
            if (!TryGetTarget(out var target, out var direction))
            {
                Debug.LogError("JK P3 did not find a move target", Context.controller);
                return;
            }

            var position = GetPosition(target, direction);
            var sorting = GetSortingOrder(position);
            
            Context.jkP3.MoveImmediate(target, direction, Context.Graph);
            Context.jkP3.SetSorting(sorting);
        }

        public IEnumerator GoTo(EJkP3Position position)
        {
            using (PoolPositions(out var positions))
            using (Context.Graph.PoolSpecialSpawnPointDirections(_specialSpawnType, true, out var directions))
            {
                if (!positions.TryGetKeyWithValue(position, out var target))
                {
                    yield break;
                }

                // If the unit is already at the target node, or already at that position, the view
                // is set on the target node and the nodes are set up again, with no animated move
                // and no move audio.
                if (target == Context.CurrentNode || position == Position)
                {
                    Context.jkP3.JkView.SetNode(target, false);
                    Context.jkP3.SetupNodes(Context.Graph);
                    yield break;
                }

                var sorting = GetSortingOrder(position);
                // Unlike GoInstant, a missing direction falls back to the enum's default value
                // rather than to LEFT.
                var direction = directions.GetValueOrDefault(target);

                // The audio scope spans the whole MoveTo coroutine and is disposed when it ends.
                using (Context.MoveAudioScope())
                {
                    yield return Context.jkP3.MoveTo(Context.Graph, target, direction, sorting, _speed,
                        Context.jkP3Controller.CameraOffset);
                }
            }
        }

        public override IEnumerator Move()
        {
            if (!TryGetTarget(out var target, out var direction))
            {
                Debug.LogError("JK P3 did not find a move target", Context.controller);
                yield break;
            }

            yield return GoTo(target, direction);
        }

        public IEnumerator GoTo(Node target, EDirection direction)
        {
            var position = GetPosition(target, direction);
            var sorting = GetSortingOrder(position);
            using (Context.MoveAudioScope())
            {
                yield return Context.jkP3.MoveTo(Context.Graph, target, direction, sorting, _speed,
                    Context.jkP3Controller.CameraOffset);
            }
        }

        /// <summary>
        /// Adds one choice for each special spawn node other than the current one, named after its
        /// position; performing a choice runs GoTo with that node and its facing. The foreach
        /// variable is fresh on each iteration in C#, so each lambda keeps its own candidate.
        /// </summary>
        public override void FillMoveTargets(List<SMoveChoice> targets)
        {
            using (Context.Graph.PoolSpecialSpawnPointDirections(_specialSpawnType, true, out var candidates))
            {
                foreach (var candidate in candidates)
                {
                    if (candidate.Key == Context.CurrentNode)
                    {
                        continue;
                    }

                    targets.Add(new SMoveChoice
                    {
                        name = GetPosition(candidate.Key, candidate.Value).ToString(),
                        perform = () => GoTo(candidate.Key, candidate.Value)
                    });
                }
            }
        }

        /// <summary>
        /// Combines the spawn points with per-node weights from PoolWeights and draws a target
        /// through TryRandomDictionary. All four pooled collections are released when the method
        /// returns, and on failure the direction is NONE.
        /// </summary>
        private bool TryGetTarget(out Node target, out EDirection direction)
        {
            using (Context.Graph.PoolSpecialSpawnPoints(_specialSpawnType, true, out var candidates))
            using (Context.Graph.PoolSpecialSpawnPointDirections(_specialSpawnType, true, out var directions))
            using (PoolPositions(out var positions))
            using (PoolWeights(positions, out var weights))
            {
                if (!candidates.TryRandomDictionary(weights, out target, out _))
                {
                    direction = EDirection.NONE;
                    return false;
                }

                direction = directions.GetValueOrDefault(target);
                return true;
            }
        }

        private PoolableDictionary<Node, EJkP3Position> PoolPositions(out Dictionary<Node, EJkP3Position> positions)
        {
            var output = PoolableDictionary<Node, EJkP3Position>.Pool(out positions);

            using (Context.Graph.PoolSpecialSpawnPointDirections(_specialSpawnType, true, out var directions))
            {
                foreach (var pair in directions)
                {
                    var candidate = pair.Key;
                    var direction = pair.Value;
                    var position = GetPosition(candidate, direction);
                    positions.SafeAddOrReplace(candidate, position);
                }
            }

            return output;
        }

        /// <summary>
        /// Resolves a node and facing to a position. A null node, or a node outside any room,
        /// counts as P1; a node in a _jk1 room is P1 and one in a _jk4 room is P4. Anywhere else,
        /// facing UP gives P2 and any other facing gives P3. For example, a platform node facing
        /// RIGHT gives P3, and the same node facing UP gives P2.
        /// </summary>
        private EJkP3Position GetPosition(Node node, EDirection direction)
        {
            if (node == null)
            {
                return EJkP3Position.P1;
            }
            
            var candidateRoom = Context.Graph.GetNodeRoom(node);
            if (candidateRoom.IsNull())
            {
                return EJkP3Position.P1;
            }

            var roomId = candidateRoom.Id;
            if (_jk1.Contains(roomId))
            {
                return EJkP3Position.P1;
            }

            if (_jk4.Contains(roomId))
            {
                return EJkP3Position.P4;
            }

            if (direction == EDirection.UP)
            {
                return EJkP3Position.P2;
            }

            return EJkP3Position.P3;
        }

        /// <summary>
        /// Scores every labelled node with GetWeight from the unit's current position, so all nodes
        /// that share a position get the same weight.
        /// </summary>
        private PoolableDictionary<Node, int> PoolWeights(Dictionary<Node, EJkP3Position> positions, out Dictionary<Node, int> weights)
        {
            var output = PoolableDictionary<Node, int>.Pool(out weights);

            var currentPosition = GetPosition(Context.jkP3.CurrentNode, Context.jkP3.CurrentDirection);

            foreach (var pair in positions)
            {
                var node = pair.Key;
                var candidatePosition = pair.Value;
                var weight = GetWeight(currentPosition, candidatePosition);
                weights.SafeAddOrReplace(node, weight);
            }

            return output;
        }

        /// <summary>
        /// Returns 0 when the target equals the current position or the attack module forbids it;
        /// otherwise it reads the first _weights row for the current position. For example, with
        /// current P1 and a row {position P1, p3 = 4}, a P3 target scores 4.
        /// </summary>
        private int GetWeight(EJkP3Position current, EJkP3Position target)
        {
            if (current == target || Context.jkP3Controller.AttackModule.IsForbidden(target))
            {
                return 0;
            }

            foreach (var weight in _weights)
            {
                if (weight.position != current)
                {
                    continue;
                }

                return target switch
                {
                    EJkP3Position.P1 => weight.p1,
                    EJkP3Position.P2 => weight.p2,
                    EJkP3Position.P3 => weight.p3,
                    EJkP3Position.P4 => weight.p4,
                    _ => 0
                };
            }

            return 0;
        }

        /// <summary>
        /// P4, and any value outside P1 to P3, uses _p4Sorting.
        /// </summary>
        private SortingOrder GetSortingOrder(EJkP3Position position)
        {
            return position switch
            {
                EJkP3Position.P1 => _p1Sorting,
                EJkP3Position.P2 => _p2Sorting,
                EJkP3Position.P3 => _p3Sorting,
                _ => _p4Sorting
            };
        }

        [Serializable]
        public class PositionWeight
        {
            public EJkP3Position position;
            public int p1;
            public int p2;
            public int p3;
            public int p4;
        }

        [Serializable]
        public class SortingOrder
        {
            /// <summary>
            /// The layer is stored by name, and GetLayers supplies the names of Unity's sorting
            /// layers to the ListLayer attribute.
            /// </summary>
            [ListLayer(nameof(GetLayers))]
            public string sortingLayer;
            public int sortingOrder = 1;

            private IEnumerable<string> GetLayers()
            {
                foreach (var layer in SortingLayer.layers)
                {
                    yield return layer.name;
                }
            }
        }
    }
}
