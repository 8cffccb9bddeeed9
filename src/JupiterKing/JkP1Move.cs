/*
 * Drives the boss's first-phase movement. It lays out the starting rooms around the center room,
 * walks the boss between special spawn points, and re-spawns the room saved in
 * p1Attack.roomToDropFromId. Move picks a target by weighted random. Each spawn index recorded in
 * p1Move.pickedIndexes lowers that point's weight, and the record clears once every index has been
 * picked. FillMoveTargets offers the same points as named choices, and each move runs through
 * GoToTarget, which sets speed by distance and plays the move sound. Context.saveableData carries
 * the picks, the cancel flag and the room to drop from one call to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    [Serializable]
    public class JkP1Move : JkMove
    {
        /// <summary>
        /// Starting weight of every spawn point before picks are subtracted.
        /// </summary>
        [SerializeField] private int _positionWeight = 10;
        /// <summary>
        /// Taken off a point's weight once per recorded pick: with 10 and 5, a point picked once
        /// weighs 5 and one picked twice weighs 0.
        /// </summary>
        [SerializeField] private int _pickWeightModifier = 5;
        /// <summary>
        /// Distance above which GoToTarget uses _longMoveSpeed; a distance exactly equal to it
        /// still uses _shortMoveSpeed.
        /// </summary>
        [SerializeField] private int _shortMoveLength = 5;
        [SerializeField] private float _shortMoveSpeed = 1f;
        [SerializeField] private float _longMoveSpeed = 3f;
        [SerializeField] private int _sortingOrder = 5;
        
        /// <summary>
        /// Selects which special spawn points serve as move targets in every method here.
        /// </summary>
        [SerializeField] private SpecialSpawnData _specialSpawnType;
        
        [SerializeField] private AudioEvent _sfx;
        
        /// <summary>
        /// Init spawns _jk1 toward North and _jk3 toward South of the center room, alongside _jk2.
        /// GetPoolToDropFrom picks its branch by which of these pools holds the saved id.
        /// </summary>
        [SerializeField] private MissionRoomPool _jk1;
        [SerializeField] private MissionRoomPool _jk2;
        [SerializeField] private MissionRoomPool _jk3;
        [SerializeField] private MissionRoomPool _platform1;
        [SerializeField] private MissionRoomPool _platform2;
        [SerializeField] private MissionRoomPool _platform3;
        [Header("Individual room pools")]
        [SerializeField] private List<JupiterKingRoomPool> _leftPlatformRoomPools;
        [SerializeField] private List<JupiterKingRoomPool> _rightPlatformRoomPools;
        [SerializeField] private List<JupiterKingRoomPool> _centerPlatformRoomPools;
        
        public IEnumerator Init()
        {
            CharacterInstanceView view = Context.instance.JkView;
            view.SetSortingOrder(_sortingOrder);
            
            List<TacticMapRoom> rooms = Context.Graph.RevealedRoomsContext.RevealedRooms;
            
            //Center room
            TacticMapRoom center = rooms[0];
            // Each Spawn is followed by rooms.Last(), so the most recently revealed room is taken
            // as the one just spawned; changing the order of these calls changes which room each
            // variable names.
            yield return Context.Spawn(center, _jk2, _jk1, EDirection.North);
            //North room
            TacticMapRoom north = rooms.Last();
            yield return Context.Spawn(center, _jk2, _jk3, EDirection.South);
            //South Room
            TacticMapRoom south = rooms.Last();

            yield return Context.Spawn(center, _jk2, _platform2, EDirection.East);
            TacticMapRoom east = rooms.Last();
            // rooms.Last() here is the east room just read. The pooled list of eligible rooms is
            // given back when the using ends, after the spawn that reads it.
            using (PoolEligibleP1P3Connections(rooms.Last().Id, _centerPlatformRoomPools, _platform1, _platform1, out List<RoomHandle> validRooms))
            {
                yield return Spawn(north, _jk1, validRooms, EDirection.East);
            }
            using (PoolEligibleP1P3Connections(east.Id, _centerPlatformRoomPools, _platform3, _platform3, out List<RoomHandle> validRooms2))
            {
                yield return Spawn(south, _jk3, validRooms2, EDirection.East);
            }
        }
        
        public IEnumerator MoveInFrontOf(TacticMapRoom room)
        {
            using (room.PoolNodes(out List<Node> nodes))
            {
                // Looks for the spawn point whose closest east neighbour lies inside the room. The
                // boss moves to the first such point and stops; if none matches, it does not move.
                using (Context.Graph.PoolSpecialSpawnPoints(_specialSpawnType, true, out List<Node> spawns))
                {
                    for (int pIndex = 0; pIndex < spawns.Count; pIndex++)
                    {
                        Node spawn = spawns[pIndex];
                        Node neighbour = Context.GetClosestNeighbour(spawn, EDirection.East);
                        
                        if (nodes.Contains(neighbour))
                        {
                            yield return GoToTarget(spawn);
                            yield break;
                        }
                    }
                }
                
            }
        }

        public IEnumerator TrySpawnMissingRoom()
        {
            if (Context.saveableData.p1Attack.roomToDropFromId.IsNullOrEmpty())
            {
                yield break;
            }
            
            // Only the first three revealed rooms are searched, so an id outside them gives null
            // and the saved id stays set.
            TacticMapRoom originRoom = GetRoomToDropFrom();
            // Given back when the routine ends, whichever way it leaves; the using below gives it
            // back sooner.
            using PoolableList<RoomHandle> pool = GetPoolToDropFrom(out MissionRoomPool fromPool);
            
            // If either lookup fails, the routine ends without spawning and keeps the saved id.
            if (!originRoom.IsNull() && !fromPool.IsNull())
            {
                // An empty pool leaves here and the saved id is kept for another try.
                if (pool.List.IsNullOrEmpty()) yield break;
                
                using (pool)
                {
                    yield return Context.Spawn(originRoom, fromPool, pool.List, EDirection.East, true);
                }
                
                // Cleared only after the spawn finishes, so later calls skip the drop.
                Context.saveableData.p1Attack.roomToDropFromId = null;
            }
        }

        public override IEnumerator Move()
        {
            // A cancelled move still clears the flag below, so only this one move is skipped.
            if (!Context.saveableData.p1Move.cancelled)
            {
                Node target = GetTarget(out int pickedIndex);

                // Recorded before moving, so the pick lowers this point's weight in later
                // GetTarget calls.
                Context.saveableData.p1Move.pickedIndexes.Add(pickedIndex);

                yield return GoToTarget(target);
            }

            Context.saveableData.p1Move.cancelled = false;
        }

        public override void FillMoveTargets(List<SMoveChoice> targets)
        {
            using (Context.Graph.PoolSpecialSpawnPoints(_specialSpawnType, true, out List<Node> spawns))
            {
                for (int pIndex = 0; pIndex < spawns.Count; pIndex++)
                {
                    // The current node is skipped but pIndex still counts it, so names stay tied
                    // to spawn list order: with four points and the boss on the second, the
                    // choices are P1, P3 and P4.
                    if (spawns[pIndex] == Context.CurrentNode)
                    {
                        continue;
                    }
                    
                    Node target = spawns[pIndex];
                    
                    targets.Add(new()
                    {
                        name = $"P{pIndex + 1}",
                        perform = () => GoToTarget(target),
                    });
                }
            }
        }

        private IEnumerator GoToTarget(Node target)
        {
            using (Context.FollowBoss())
            {
                using (Context.MoveAudioScope())
                {
                    // With the defaults, a distance of 7 is above 5 and moves at speed 3, while a
                    // distance of 5 moves at speed 1.
                    float speed = target.Distance(Context.instance.CurrentNode) > _shortMoveLength ? _longMoveSpeed : _shortMoveSpeed;
                    
                    Context.Play(_sfx, Context.instance.transform);
                    
                    yield return Context.instance.MoveTo(Context.Graph, target, speed);
                }
            }
        }
        
        private Node GetTarget(out int pickedIndex)
        {
            using (Context.Graph.PoolSpecialSpawnPoints(_specialSpawnType, true, out List<Node> allSpawns))
            {
                using (allSpawns.Pool(out List<Node> candidates))
                {
                    using (PoolableDictionary<Node, float>.Pool(out Dictionary<Node, float> weights))
                    {
                        // The reset runs before weighting, so a completed round of picks starts
                        // again with equal weights.
                        TryResetPicks(allSpawns); 
                        
                        SetWeights(allSpawns, weights);
                        
                        // Weights are set for all points, the current one included, but the
                        // current node is removed here so it is not chosen as the target.
                        candidates.Remove(Context.CurrentNode);

                        Node target = candidates.Random(c => weights.GetValueOrDefault(c));

                        // The index is taken in the full spawn list, which is the list
                        // TryResetPicks and SetWeights read.
                        pickedIndex = allSpawns.IndexOf(target);

                        return target;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the saved picks only when every index from 0 to Count - 1 appears at least once;
        /// duplicates count no extra, and an empty list clears at once.
        /// </summary>
        private void TryResetPicks(List<Node> candidates)
        {
            List<int> pickedIndexes = Context.saveableData.p1Move.pickedIndexes;
            
            for (int i = 0; i < candidates.Count; i++)
            {
                if (!pickedIndexes.Contains(i))
                {
                    return;
                }
            }
            
            pickedIndexes.Clear();
        }

        private void SetWeights(List<Node> candidates, Dictionary<Node, float> weights)
        {
            List<int> pickedIndexes = Context.saveableData.p1Move.pickedIndexes;
            
            foreach (Node c in candidates)
            {
                weights[c] = _positionWeight;
            }
            
            // Each entry subtracts once, so duplicate indexes stack: four points with picks [0, 2,
            // 2] weigh 5, 10, 0, 10. Indexes that TryGet can't resolve are skipped.
            foreach (int index in pickedIndexes)
            {
                if (candidates.TryGet(index, out Node node))
                {
                    weights[node] -= _pickWeightModifier;
                }
            }
        }
        
        private PoolableList<RoomHandle> GetPoolToDropFrom(out MissionRoomPool fromPool)
        {
            string id = Context.saveableData.p1Attack.roomToDropFromId;
            // The saved id chooses the branch: an id in _jk1 or _jk2 takes those branches, and any
            // other id falls through to the _jk3 branch.
            if (_jk1.Contains(id))
            {
                Context.Graph.TryFindRoomFromPool(_platform2, out TacticMapRoom jkRoom);
                
                fromPool = _jk1;
                return PoolEligibleP1P3Connections(jkRoom.Id, _centerPlatformRoomPools, _platform1, _platform1, out List<RoomHandle> _);
            }
            else if (_jk2.Contains(id))
            {
                Context.Graph.TryFindRoomFromPool(_platform1, out TacticMapRoom left);
                Context.Graph.TryFindRoomFromPool(_platform3, out TacticMapRoom right);
                
                fromPool = _jk2;
                // The center branch gathers eligible rooms from both the left and right platform
                // rooms, each with its own list of room pools.
                return PoolEligibleP1P3Connections(left.Id, _leftPlatformRoomPools, right.Id, _rightPlatformRoomPools, _platform2, out List<RoomHandle> _);
            }
            
            Context.Graph.TryFindRoomFromPool(_platform2, out TacticMapRoom jkRoom2);
            
            fromPool = _jk3;
            return PoolEligibleP1P3Connections(jkRoom2.Id, _centerPlatformRoomPools, _platform3, _platform3, out List<RoomHandle> _);
        }

        private TacticMapRoom GetRoomToDropFrom()
        {
            List<TacticMapRoom> potentialAttachments = Context.Graph.RevealedRoomsContext.RevealedRooms;
            string id = Context.saveableData.p1Attack.roomToDropFromId;
            
            // Reads indexes 0 to 2 without a bounds check, so the revealed list must hold at least
            // three rooms.
            for (int roomIndex = 0; roomIndex < 3; roomIndex++)
            {
                TacticMapRoom room = potentialAttachments[roomIndex];
                if (room.Id == id) return room;
            }
            
            return null;
        }
    }
}
