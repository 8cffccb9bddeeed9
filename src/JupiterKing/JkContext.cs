/*
 * Holds the Jupiter King fight's shared state and sends calls to whichever of its three phases is
 * active. The phase comes from which phase instances are set: a phase 3 instance outranks phase 2,
 * and with neither set the base instance counts as phase 1. GetBoss, GetModule and
 * GetPhaseController all follow that rule. The Spawn overloads draw a random room from a pool
 * while avoiding ids already in saveableData.droppedRooms, add the pick to that list, then pass it
 * to flow.ConnectRoom. The zoom helpers run a pixels-per-unit change alongside a camera focus,
 * inside a zoom override scope.
 */
using System;
using System.Collections;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    public class JkContext : BossContext<JupiterKingInstance, JupiterKingController, JupiterKingData>
    {
        #region Phase 1

        internal JkP1Controller jkP1Controller;
        internal bool p1Initialized = false;
        internal bool p1ToP2Transition = false;

        #endregion Phase 1

        #region Phase 2

        internal JupiterKingPhase2Instance jkP2;
        internal JkP2Controller jkP2Controller;
        internal BossModuleSheet jkP2MainModule;
        internal bool p2Initialized = false;

        #endregion Phase 2

        #region Phase 3

        internal JupiterKingPhase3Instance jkP3;
        internal JkP3Controller jkP3Controller;
        internal BossModuleSheet jkP3MainModule;
        internal bool p3Initialized = false;

        #endregion Phase 3

        #region Margaret

        internal JkMargaretReactions margaretReactions;

        #endregion Margaret

        #region Debug

        internal int TurnsOverride = 0;

        #endregion Debug

        /// <summary>
        /// Adds the saved offset to the flow's own turn count, so a restored fight keeps counting
        /// from where it was; for example, flow.Turns 4 with turnOffset 2 gives 6.
        /// </summary>
        internal int Turn => flow.Turns + saveableData.turnOffset;

        /// <summary>
        /// The phase depends only on which instance references are set, checked from highest to
        /// lowest, so once jkP3 is set this returns 3 whether or not jkP2 is still set.
        /// </summary>
        internal int GetPhase()
        {
            if (jkP3.IsNotNull()) return 3;
            if (jkP2.IsNotNull()) return 2;
            return 1;
        }

        /// <summary>
        /// Phase 1, and any other value, falls back to the base instance inherited from
        /// BossContext.
        /// </summary>
        internal override BossInstance GetBoss()
        {
            return GetPhase() switch
            {
                2 => jkP2,
                3 => jkP3,
                _ => instance,
            };
        }

        internal JkPhaseController GetPhaseController() => GetPhaseController(GetPhase());
        /// <summary>
        /// From phase 3 this asks for phase 4, which the default arm below maps to the phase 1
        /// controller.
        /// </summary>
        internal JkPhaseController GetNextPhaseController() => GetPhaseController(GetPhase() + 1);
        /// <summary>
        /// Any number other than 1 to 3 maps to the phase 1 controller.
        /// </summary>
        internal JkPhaseController GetPhaseController(int phase)
        {
            return phase switch
            {
                1 => jkP1Controller,
                2 => jkP2Controller,
                3 => jkP3Controller,
                _ => jkP1Controller,
            };
        }

        /// <summary>
        /// Uses the same phase mapping as GetBoss, with phase 1 using the inherited mainModule.
        /// </summary>
        internal override BossModuleSheet GetModule()
        {
            return GetPhase() switch
            {
                2 => jkP2MainModule,
                3 => jkP3MainModule,
                _ => mainModule,
            };
        }

        internal Node GetNeighbour(EDirection direction, int distance)
        {
            return Graph.DistantNeighbour(GetBoss().CurrentNode, direction, distance);
        }

        internal Node GetClosestNeighbour(EDirection direction)
        {
            return GetClosestNeighbour(GetBoss().CurrentNode, direction);
        }

        /// <summary>
        /// Tries distances 1 through 99 in order and returns the first non-null neighbour, or null
        /// if there is none in that range.
        /// </summary>
        internal Node GetClosestNeighbour(Node from, EDirection direction)
        {
            Node closest = null;
            // The loop body is empty; the step clause fetches the neighbour first and then
            // increments, so the condition checks a node fetched at distance - 1.
            for (int distance = 1; closest == null && distance < 100; closest = Graph.DistantNeighbour(from, direction, distance), distance++) { }
            return closest;
        }

        internal IEnumerator Spawn(TacticMapRoom from, MissionRoomPool fromPool, MissionRoomPool pool, EDirection direction = EDirection.NORTH, bool dropTilemaps = true)
        {
            return Spawn(from, fromPool.poolName, pool, direction, dropTilemaps);
        }
        /// <summary>
        /// The picked id is added to droppedRooms before connecting, so later draws from a pool
        /// holding that id skip it. Tilemaps either drop in or appear at once, never both, because
        /// appearTilemapInstantly is the inverse of dropTilemaps.
        /// </summary>
        internal IEnumerator Spawn(TacticMapRoom from, string fromPoolId, MissionRoomPool pool, EDirection direction = EDirection.NORTH, bool dropTilemaps = true)
        {
            pool.ResetPick();

            RoomHandle room = GetRandomRoom(pool);
            saveableData.droppedRooms.Add(room.Id);
            bool appearTilemapInstantly = !dropTilemaps;
            yield return flow.ConnectRoom(from, fromPoolId, room, direction, dropTilemaps, appearTilemapInstantly: appearTilemapInstantly);
        }

        /// <summary>
        /// Draws a room id that is not in droppedRooms. When the check below passes, the pool's
        /// history is reset: only the most recently dropped id from this pool is kept, so the next
        /// draw avoids just that one room. Example: pool A, B, C with droppedRooms A, B, C gives
        /// last = C, then droppedRooms becomes C, and the draw is between A and B.
        /// </summary>
        private RoomHandle GetRandomRoom(MissionRoomPool pool)
        {
            // roomPool exists only inside this using block, so only the chosen handle leaves the
            // method.
            using (pool.PoolRooms(out var roomPool))
            {
                // A pool with one room returns it at once and skips the history bookkeeping, even
                // if that room was the last one dropped.
                if (roomPool.Count == 1) return pool.GetHandle(roomPool[0]);

                if (saveableData.droppedRooms.Contains(roomPool))
                {
                    string last = null;
                    // Scans from the end so that last is the newest dropped id that belongs to
                    // this pool.
                    for (int i = saveableData.droppedRooms.Count - 1; i >= 0; i--)
                    {
                        if (roomPool.Contains(saveableData.droppedRooms[i]))
                        {
                            last = saveableData.droppedRooms[i];
                            break;
                        }
                    }

                    saveableData.droppedRooms.RemoveRange(roomPool);
                    saveableData.droppedRooms.AddNotNullNoDuplicate(last);
                }
                roomPool.RemoveRange(saveableData.droppedRooms);
                string rand = roomPool.Random();
                return pool.GetHandle(rand);
            }
        }

        internal IDisposable MoveAudioScope()
        {
            return controller.GetMoveAudioScope();
        }

        internal IEnumerator Spawn(TacticMapRoom from, MissionRoomPool fromPool, System.Collections.Generic.List<RoomHandle> pool, EDirection direction = EDirection.NORTH, bool dropTilemaps = true)
        {
            return Spawn(from, fromPool.poolName, pool, direction, dropTilemaps);
        }
        /// <summary>
        /// Does the same as the pool-based overload, but takes an explicit handle list and does not
        /// call ResetPick.
        /// </summary>
        internal IEnumerator Spawn(TacticMapRoom from, string fromPoolId, System.Collections.Generic.List<RoomHandle> pool, EDirection direction = EDirection.NORTH, bool dropTilemaps = true)
        {
            RoomHandle room = GetRandomRoom(pool);
            saveableData.droppedRooms.Add(room.Id);
            bool appearTilemapInstantly = !dropTilemaps;
            yield return flow.ConnectRoom(from, fromPoolId, room, direction, dropTilemaps, appearTilemapInstantly: appearTilemapInstantly);
        }

        /// <summary>
        /// Applies the same history reset and exclusion to the ids of the given handles, then maps
        /// the drawn id back to the first handle that has it. Duplicate ids in the list are
        /// collapsed before the draw.
        /// </summary>
        private RoomHandle GetRandomRoom(System.Collections.Generic.List<RoomHandle> pool)
        {
            using (PoolableList<string>.Pool(out var roomPool))
            {
                if (pool.Count == 1) return pool[0];

                foreach (var room in pool)
                {
                    roomPool.AddNotNullNoDuplicate(room.Id);
                }
                if (saveableData.droppedRooms.Contains(roomPool))
                {
                    string last = null;
                    for (int i = saveableData.droppedRooms.Count - 1; i >= 0; i--)
                    {
                        if (roomPool.Contains(saveableData.droppedRooms[i]))
                        {
                            last = saveableData.droppedRooms[i];
                            break;
                        }
                    }

                    saveableData.droppedRooms.RemoveRange(roomPool);
                    saveableData.droppedRooms.AddNotNullNoDuplicate(last);
                }
                roomPool.RemoveRange(saveableData.droppedRooms);
                string rand = roomPool.Random();
                foreach (var room in pool)
                {
                    if (room.Id == rand) return room;
                }
                // Reached only when no handle in the list has the drawn id.
                return null;
            }
        }

        /// <summary>
        /// Without an offset the controller does the focusing. With an offset the flow's FocusBoss
        /// does it.
        /// </summary>
        internal IEnumerator Focus()
        {
            return controller.Focus();
        }
        internal IEnumerator Focus(Vector3 offset)
        {
            return flow.FocusBoss(offset);
        }

        internal IEnumerator Zoom(Vector3 offset)
        {
            return Zoom(offset, 0f);
        }
        /// <summary>
        /// Passes 136 as the ppu value.
        /// </summary>
        internal IEnumerator Zoom(Vector3 offset, float duration)
        {
            return Zoom(136, offset, duration);
        }
        /// <summary>
        /// The pixels-per-unit routine is started as its own coroutine so it runs while the focus
        /// plays. It is then awaited, and the override scope is disposed only after both have
        /// finished.
        /// </summary>
        internal IEnumerator Zoom(int ppu, Vector3 offset, float duration)
        {
            using (flow.Camera.OverrideZoom(duration))
            {
                var zoom = flow.Camera.PPURoutine(ppu).StartCoroutine();
                yield return Focus(offset);
                yield return zoom;
            }
        }

        internal IEnumerator Dezoom(Vector3 offset)
        {
            return Dezoom(offset, 0f);
        }
        /// <summary>
        /// Mirrors Zoom, but resets pixels per unit instead of setting a value.
        /// </summary>
        internal IEnumerator Dezoom(Vector3 offset, float duration)
        {
            using (flow.Camera.OverrideZoom(duration))
            {
                var zoom = flow.Camera.ResetPPU().StartCoroutine();
                yield return Focus(offset);
                yield return zoom;
            }
        }
    }
}
