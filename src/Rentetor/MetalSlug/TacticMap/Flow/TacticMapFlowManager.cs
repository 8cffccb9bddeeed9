using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// The fight's flow: the current map, the turn count, the camera, and the map changes that the
    /// flow plays (reveals and room drops).
    /// </summary>
    [CreateAssetMenu(fileName = "TacticMapFlowManager", menuName = "MetalSlug/Flow/TacticMapFlowManager")]
    public class TacticMapFlowManager : ScriptableObject
    {
        [SerializeField] private MissionSheetReference _selectedMission;
        [SerializeField] private AbstractBossTable _bossTable;
        [SerializeField] private AiController _ai;
        [SerializeField] private TacticMapCamera _camera;

        private TacticMapGraph _tacticMap;

        public TacticMapGraph TacticMap
        {
            get => _tacticMap;
            set
            {
                _tacticMap = value;
                if (value != null)
                {
                    value.Flow = this;
                }
            }
        }
        public TacticMapCamera Camera => _camera;
        public int Turns { get; set; }

        /// <summary>
        /// Sets the turn count, as when a fight goes on from a saved turn.
        /// </summary>
        public void RestoreTurns(int turns) => Turns = turns;

        public IEnumerator FocusBoss(Vector3 offset)
        {
            if (TacticMap.TryGetBoss(out var boss))
            {
                Camera.Focus(boss.transform.position + offset, false);
            }
            yield break;
        }

        public IEnumerator FocusBoss() => FocusBoss(Vector3.zero);

        public IEnumerator FocusNode(Node node) => Camera.FocusNode(node);

        public IEnumerator FocusMultipleTargets(List<CharacterInstance> units, bool instant)
        {
            if (units.Count > 0)
            {
                Camera.Focus(units.Barycentre(), instant);
            }
            yield break;
        }

        /// <summary>
        /// Tilts the room to warn that it is about to fall (the shake is a placeholder).
        /// </summary>
        public IEnumerator Tilt(TacticMapRoom room)
        {
            if (room != null)
            {
                yield return Camera.FocusNode(room.GetFocusNode(TacticMap));
            }
        }

        /// <summary>
        /// Empties the map before the next one is built: every room leaves, destroyed when asked.
        /// </summary>
        public void ClearAll(bool destroyRooms)
        {
            foreach (var room in new List<TacticMapRoom>(TacticMap.Rooms))
            {
                TacticMap.RemoveRoom(room);
                if (destroyRooms)
                {
                    Object.Destroy(room.gameObject);
                }
            }
            TacticMap.SetBoss(null);
        }

        /// <summary>
        /// Builds the selected mission's map on the emptied one: its rooms, the first ones
        /// revealed, then its boss on its spawn point, handed to the boss table.
        /// </summary>
        public IEnumerator ComputeMissionGraph(TilemapGraph tilemapGraph, bool countTurn)
        {
            var mission = _selectedMission.Object;
            TacticMapRoom previous = null;
            for (int i = 0; i < mission.Rooms.Count; i++)
            {
                var handle = mission.Rooms[i];
                yield return handle.Load();
                var room = Object.Instantiate(handle.LoadedPrefab, TacticMap.Grid.transform).GetComponent<TacticMapRoom>();
                room.name = handle.Id;
                TacticMap.AddRoom(room);
                if (i < mission.RevealedRooms)
                {
                    TacticMap.Reveal(room);
                }
                previous = room;
            }
            var bossRoom = FindBossRoom(mission.Boss);
            if (bossRoom != null)
            {
                yield return SpawnBoss(bossRoom, mission.Boss, mission.BossPrefab);
                yield return _bossTable.Init(_ai, TacticMap, bossRoom, TacticMap.Boss);
            }
        }

        /// <summary>
        /// The first room that holds the boss sheet's spawn point, or null.
        /// </summary>
        public TacticMapRoom FindBossRoom(BossSheet sheet) => TacticMap.Rooms.Find(room => room.TryGetBossSpawnPoints(sheet, out _, out _));

        /// <summary>
        /// Instantiates the boss, sets it up on the room's boss spawn point and hands it to the map.
        /// </summary>
        public IEnumerator SpawnBoss(TacticMapRoom room, BossSheet sheet, BossInstance prefab)
        {
            room.TryGetBossSpawnPoints(sheet, out var spawn, out _);
            var boss = Object.Instantiate(prefab);
            boss.name = sheet.name;
            yield return boss.Init(sheet, TacticMap, TacticMap.GetNode(spawn.position, true));
            TacticMap.SetBoss(boss);
        }

        public IEnumerator FocusUnit(CharacterInstance unit) => Camera.FocusNode(unit.CurrentNode);

        public IEnumerator FocusMissionCenter() => FocusMissionCenter(Vector3.zero);

        /// <summary>
        /// Looks at the middle of the revealed rooms, moved by the offset.
        /// </summary>
        public IEnumerator FocusMissionCenter(Vector3 offset)
        {
            using (TacticMap.PoolAllNodes(out var nodes))
            {
                BoundsInt bounds = default;
                nodes.GetBounds(ref bounds);
                var center = (Vector3)(bounds.min + bounds.max - Vector3Int.one) * 0.5f;
                Camera.Focus(center + offset, false);
            }
            yield break;
        }

        public IEnumerator FocusTargets(List<AttackContext> attacks)
        {
            if (attacks.Count > 0)
            {
                yield return Camera.FocusNode(attacks[0].Pivot);
            }
        }

        public IEnumerator FocusDropAndRemoveRoom(TacticMapRoom room, bool tilt)
        {
            yield return Camera.FocusNode(room.Nodes.SafeGet(0));
            yield return DropAndRemoveRoom(room, tilt);
        }

        /// <summary>
        /// The room falls: every unit on it dies and the room leaves the map. The bodies keep their
        /// last node until they are moved.
        /// </summary>
        public IEnumerator DropAndRemoveRoom(TacticMapRoom room, bool tilt)
        {
            using (TacticMap.PoolUnitsInRoom(room, out var units))
            {
                units.KillAllImmediate(false);
            }
            TacticMap.RemoveRoom(room);
            yield break;
        }

        public IEnumerator FocusBoss(Vector2 offset)
        {
            if (TacticMap.TryGetBoss(out var boss))
            {
                yield return FocusNode(boss.CurrentNode, offset);
            }
        }

        public IEnumerator FocusNode(Node node, Vector2 offset)
        {
            if (node != null)
            {
                Camera.FocusImmediate(node.ElevatedPosition + (Vector3)offset);
            }
            yield break;
        }

        public IEnumerator FocusRoom(TacticMapRoom room) => Camera.FocusNode(room.GetFocusNode(TacticMap));

        public IEnumerator FocusTargets(List<AttackContext> attacks, bool ignoreFocused) => FocusTargets(attacks);

        /// <summary>
        /// Loads the handle's room and reveals it against the side of the room in the direction,
        /// centred along that side.
        /// </summary>
        public IEnumerator ConnectRoom(TacticMapRoom from, string poolName, RoomHandle handle, EDirection direction,
            bool dropTilemaps, bool focus = false, bool appearTilemapInstantly = false)
        {
            yield return handle.Load();
            var room = Object.Instantiate(handle.LoadedPrefab, TacticMap.Grid.transform).GetComponent<TacticMapRoom>();
            room.name = handle.Id;
            var size = room.Size;
            var origin = direction switch
            {
                EDirection.UP => new Vector2Int(from.Origin.x + (from.Size.x - size.x) / 2, from.Origin.y + from.Size.y),
                EDirection.DOWN => new Vector2Int(from.Origin.x + (from.Size.x - size.x) / 2, from.Origin.y - size.y),
                EDirection.RIGHT => new Vector2Int(from.Origin.x + from.Size.x, from.Origin.y + (from.Size.y - size.y) / 2),
                _ => new Vector2Int(from.Origin.x - size.x, from.Origin.y + (from.Size.y - size.y) / 2),
            };
            room.SetOrigin(FreeOrigin(from, room, origin, direction));
            TacticMap.AddRoom(room);
            TacticMap.Reveal(room, direction);
            if (dropTilemaps && !appearTilemapInstantly && !TacticMapRoom.InstantReveal)
            {
                RoomReveal.TilemapDropped();
            }
            if (focus)
            {
                yield return FocusRoom(room);
            }
        }

        /// <summary>
        /// A side holds several connections: when the centred place on that side is taken by
        /// another room, the room slides along the side to the nearest free place that still
        /// touches the from room ahead, or back at most to the corner place before the side's start.
        /// </summary>
        private Vector2Int FreeOrigin(TacticMapRoom from, TacticMapRoom room, Vector2Int origin, EDirection direction)
        {
            bool vertical = direction is EDirection.UP or EDirection.DOWN;
            var step = vertical ? new Vector2Int(1, 0) : new Vector2Int(0, 1);
            int fromSpan = vertical ? from.Size.x : from.Size.y;
            int roomSpan = vertical ? room.Size.x : room.Size.y;
            for (int k = 0; k <= Mathf.Max(fromSpan, roomSpan); k++)
            {
                if (k < fromSpan - (fromSpan - roomSpan) / 2 && IsFree(room, origin + step * k))
                {
                    return origin + step * k;
                }
                if (k > 0 && k <= roomSpan && IsFree(room, origin - step * k))
                {
                    return origin - step * k;
                }
            }
            return origin;
        }

        private bool IsFree(TacticMapRoom room, Vector2Int origin)
            => !TacticMap.Rooms.Exists(other => other != room && Overlaps(other, origin, room.Size));

        private static bool Overlaps(TacticMapRoom other, Vector2Int origin, Vector2Int size)
            => origin.x < other.Origin.x + other.Size.x && other.Origin.x < origin.x + size.x
            && origin.y < other.Origin.y + other.Size.y && other.Origin.y < origin.y + size.y;

        /// <summary>
        /// Takes the room off the map; the units on it die first when killUnits is set. Their
        /// bodies keep their last node until they are moved.
        /// </summary>
        public void RemoveRoom(TacticMapRoom room, bool killUnits = false)
        {
            if (killUnits)
            {
                using (TacticMap.PoolUnitsInRoom(room, out var units))
                {
                    units.KillAllImmediate(false);
                }
            }
            TacticMap.RemoveRoom(room);
            room.Hide();
            Object.Destroy(room.gameObject);
        }

        /// <summary>
        /// Reveals every hidden room that touches a revealed one on that side.
        /// </summary>
        public IEnumerator ForceReveal(EDirection direction, bool focus, bool instant)
        {
            using (PoolableList<Node>.Pool(out var exits))
            {
                TacticMap.FillExits(exits);
                foreach (var exit in exits)
                {
                    var next = TacticMap.TilemapGraph.GetNode(exit.Cell + direction.ToOffset());
                    var room = TacticMap.GetRoom(next);
                    if (room != null && !TacticMap.IsRevealed(next))
                    {
                        TacticMap.Reveal(room);
                        if (focus)
                        {
                            yield return Camera.FocusNode(next);
                        }
                    }
                }
            }
        }
    }
}
