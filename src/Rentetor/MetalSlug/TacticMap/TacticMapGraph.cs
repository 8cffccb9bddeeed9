using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The rooms that have been revealed so far, in reveal order.
    /// </summary>
    public class RevealedRoomsContext
    {
        /// <summary>
        /// A revealed room and the side of the room it was connected to (None for a room revealed
        /// in place).
        /// </summary>
        public class SEntry
        {
            public TacticMapRoom room;
            public EDirection direction;
        }

        public List<TacticMapRoom> RevealedRooms { get; } = new();
        /// <summary>
        /// One entry per revealed room, in the same order as RevealedRooms.
        /// </summary>
        public List<SEntry> Rooms { get; } = new();

        public bool TryGetEntry(TacticMapRoom room, out SEntry entry)
        {
            entry = Rooms.Find(e => e.room == room);
            return entry != null;
        }

        public void Remove(TacticMapRoom room)
        {
            RevealedRooms.Remove(room);
            Rooms.RemoveAll(entry => entry.room == room);
        }
    }

    /// <summary>
    /// The battle map: rooms and their nodes, the props on them, the two parties and the boss.
    /// Only nodes of revealed rooms take part in the fight.
    /// </summary>
    public partial class TacticMapGraph
    {
        private readonly Dictionary<Node, TacticMapRoom> _rooms = new();
        private readonly Dictionary<Node, List<PropModule>> _props = new();
        private readonly HashSet<Node> _exitZone = new();
        private readonly CharacterParty _playerParty;
        private readonly CharacterParty _enemyParty;

        public TacticMapGraph(List<TacticMapRoom> rooms, CharacterParty playerParty, CharacterParty enemyParty)
        {
            _playerParty = playerParty;
            _enemyParty = enemyParty;
            Rooms.AddRange(rooms);
            foreach (var room in rooms)
            {
                AddNodes(room);
            }
        }

        public List<TacticMapRoom> Rooms { get; } = new();
        public RevealedRoomsContext RevealedRoomsContext { get; } = new();
        public TilemapGraph TilemapGraph { get; } = new();
        public BossInstance Boss { get; set; }
        public TacticMapFlowManager Flow { get; set; }
        /// <summary>
        /// The nodes that only extend the rooms' edges.
        /// </summary>
        public ExtendGraph ExtendGraph => new(this);

        /// <summary>
        /// The scene object the rooms are placed under.
        /// </summary>
        public Grid Grid => _grid != null ? _grid : _grid = new GameObject("Grid").AddComponent<Grid>();

        private Grid _grid;

        public void SetBoss(BossInstance boss) => Boss = boss;

        public bool HasAnyBoss(List<BossSheet> sheets) => TryGetBoss(out var boss) && sheets.Contains(boss.Sheet);

        #region Rooms

        public void Reveal(TacticMapRoom room, EDirection direction = EDirection.None)
        {
            if (Rooms.Contains(room) && !RevealedRoomsContext.RevealedRooms.Contains(room))
            {
                RevealedRoomsContext.RevealedRooms.AddNotNullNoDuplicate(room);
                RevealedRoomsContext.Rooms.Add(new RevealedRoomsContext.SEntry { room = room, direction = direction });
            }
        }

        public bool IsRevealed(Node node) => node != null && _rooms.TryGetValue(node, out var room)
            && RevealedRoomsContext.RevealedRooms.Contains(room);

        public TacticMapRoom GetRoom(Node node) => node != null && _rooms.TryGetValue(node, out var room) ? room : null;

        /// <summary>
        /// Takes the room and its nodes and props off the map.
        /// </summary>
        public void RemoveRoom(TacticMapRoom room)
        {
            foreach (var node in room.Nodes)
            {
                node.Deactivated = true;
                TilemapGraph.Remove(node);
                _rooms.Remove(node);
                _props.Remove(node);
            }
            Rooms.Remove(room);
            RevealedRoomsContext.Remove(room);
        }

        /// <summary>
        /// Puts a room on the map, hidden until revealed.
        /// </summary>
        public void AddRoom(TacticMapRoom room)
        {
            Rooms.AddNotNullNoDuplicate(room);
            AddNodes(room);
        }

        public TacticMapRoom GetNodeRoom(Node node) => GetRoom(node);

        public TacticMapRoom GetEntityRoom(CharacterInstance unit) => GetRoom(unit.CurrentNode);

        /// <summary>
        /// The first revealed room that comes from the pool.
        /// </summary>
        public bool TryFindRoomFromPool(MissionRoomPool pool, out TacticMapRoom room)
        {
            room = RevealedRoomsContext.RevealedRooms.Find(r => pool.Contains(r.Id));
            return room != null;
        }

        public void FillRoomsFromPool(MissionRoomPool pool, List<TacticMapRoom> rooms)
        {
            foreach (var room in RevealedRoomsContext.RevealedRooms)
            {
                if (pool.Contains(room.Id))
                {
                    rooms.Add(room);
                }
            }
        }

        public PoolableList<TacticMapRoom> PoolRoomsFromPool(MissionRoomPool pool, out List<TacticMapRoom> rooms)
        {
            var poolable = PoolableList<TacticMapRoom>.Pool(out rooms);
            FillRoomsFromPool(pool, rooms);
            return poolable;
        }

        public int CountUnitsInRoom(TacticMapRoom room)
        {
            List<CharacterInstance> units = null;
            using (PoolUnitsOnNodes(room.Nodes, ref units))
            {
                return units.FindAll(unit => unit.Alive).Count;
            }
        }

        /// <summary>
        /// The nodes of the room the unit stands in.
        /// </summary>
        public PoolableList<Node> PoolRoomNodes(CharacterInstance unit, ref List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            GetEntityRoom(unit)?.FillNodesInRoom(nodes);
            return poolable;
        }

        /// <summary>
        /// Turns off the props standing in the room: they no longer count on the map.
        /// </summary>
        public void DeactivatePropsInRoom(TacticMapRoom room)
        {
            foreach (var node in room.Nodes)
            {
                if (_props.TryGetValue(node, out var modules))
                {
                    foreach (var module in modules)
                    {
                        module.gameObject.SetActive(false);
                    }
                    _props.Remove(node);
                }
            }
        }

        public void DeactivateAllProps()
        {
            foreach (var room in Rooms)
            {
                DeactivatePropsInRoom(room);
            }
        }

        /// <summary>
        /// The transforms of the map: its rooms, and the units on it when withUnits.
        /// </summary>
        public PoolableList<Transform> PoolTransforms(bool withUnits, ref List<Transform> transforms)
        {
            var poolable = PoolableList<Transform>.Pool(out transforms);
            foreach (var room in Rooms)
            {
                transforms.Add(room.transform);
            }
            if (withUnits)
            {
                foreach (var party in new[] { _playerParty, _enemyParty })
                {
                    foreach (var unit in party.AllInstances)
                    {
                        transforms.Add(unit.transform);
                    }
                }
            }
            return poolable;
        }

        public PoolableList<Transform> PoolTransforms(out List<Transform> transforms)
        {
            transforms = null;
            return PoolTransforms(true, ref transforms);
        }

        private void AddNodes(TacticMapRoom room)
        {
            for (int x = 0; x < room.Size.x; x++)
            {
                for (int y = 0; y < room.Size.y; y++)
                {
                    var local = new Vector2Int(x, y);
                    var cell = room.Origin + local;
                    // Tiles listed on the same position stack their nodes on the cell, in list order.
                    var tiles = room.Tiles.FindAll(t => t.position == local);
                    foreach (var tile in tiles.Count > 0 ? tiles : new List<TacticMapRoom.STile> { null })
                    {
                        var node = new Node(new Vector3Int(cell.x, cell.y, tile?.height ?? 0), tile?.walkable ?? true, tile?.extended ?? false);
                        TilemapGraph.Add(node);
                        _rooms[node] = room;
                        room.Nodes.Add(node);
                        if (tile != null && tile.exit)
                        {
                            _exitZone.Add(node);
                        }
                        if (tile != null && tile.prop != null)
                        {
                            var prop = Object.Instantiate(tile.prop);
                            prop.transform.position = node.ElevatedPosition;
                            _props[node] = new List<PropModule>(prop.GetComponents<PropModule>());
                            prop.GetComponent<Destructible>()?.Nodes.Add(node);
                            foreach (var splitter in prop.GetComponents<DeathRaySplitter>())
                            {
                                splitter.Origin = node;
                                splitter.Graph = this;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Nodes

        /// <summary>
        /// The node on that cell; nodes of rooms not revealed yet only when includeHidden.
        /// </summary>
        public Node GetNode(Vector3Int position, bool includeHidden = false)
        {
            var node = TilemapGraph.GetNode(new Vector2Int(position.x, position.y));
            return includeHidden || IsRevealed(node) ? node : null;
        }

        /// <summary>
        /// The revealed node that many steps away in the direction, or null past the edge or with
        /// no direction.
        /// </summary>
        public Node DistantNeighbour(Node node, EDirection direction, int distance)
        {
            if (node == null || direction >= EDirection.MAX)
            {
                return null;
            }
            var cell = node.Cell + direction.ToOffset() * distance;
            return GetNode(new Vector3Int(cell.x, cell.y, 0));
        }

        public bool IsExtendedNode(Node node) => node.Extended;

        /// <summary>
        /// The last revealed node reached by walking from the node in the direction; false when the
        /// node is null or the first step already leaves the map.
        /// </summary>
        public bool GetFarthestAlignedNode(Node from, EDirection direction, out Node farthest)
        {
            farthest = null;
            for (var next = DistantNeighbour(from, direction, 1); next != null; next = DistantNeighbour(next, direction, 1))
            {
                farthest = next;
            }
            return farthest != null;
        }

        public Vector3 GetNodeGroundPositionForCoordinates(Vector3Int coordinates) => new(coordinates.x, coordinates.y, 0);

        public Vector3 GetWorldDirectionOffset(EDirection direction)
        {
            var offset = direction.ToOffset();
            return new Vector3(offset.x, offset.y, 0);
        }

        /// <summary>
        /// The node nearest to the average position of the nodes.
        /// </summary>
        public Node Barycentre(List<Node> nodes)
        {
            var center = nodes.Barycentre();
            Node best = null;
            float bestDistance = float.MaxValue;
            foreach (var node in nodes)
            {
                float distance = Vector3.Distance(node.Position, center);
                if (distance < bestDistance)
                {
                    best = node;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// Every revealed node.
        /// </summary>
        public PoolableList<Node> PoolAllNodes(out List<Node> nodes)
        {
            nodes = null;
            return RevealedRoomsContext.RevealedRooms.PoolNodes(ref nodes);
        }

        public List<Node> ReadOnlyNodes()
        {
            using (PoolAllNodes(out var nodes))
            {
                return new List<Node>(nodes);
            }
        }

        /// <summary>
        /// The revealed nodes with x and y in the ranges (bounds included).
        /// </summary>
        public PoolableList<Node> PoolNodesCoordinatesRange(Vector2Int xRange, Vector2Int yRange, out List<Node> nodes)
        {
            var poolable = PoolAllNodes(out nodes);
            nodes.RemoveAll(node => node.Cell.x < xRange.x || node.Cell.x > xRange.y || node.Cell.y < yRange.x || node.Cell.y > yRange.y);
            return poolable;
        }

        /// <summary>
        /// Each node's revealed neighbour in the direction, for the nodes that have one.
        /// </summary>
        public PoolableDictionary<Node, Node> PoolNeighbours(List<Node> nodes, EDirection direction, out Dictionary<Node, Node> neighbours)
        {
            var poolable = PoolableDictionary<Node, Node>.Pool(out neighbours);
            foreach (var node in nodes)
            {
                var next = DistantNeighbour(node, direction, 1);
                if (next != null)
                {
                    neighbours[node] = next;
                }
            }
            return poolable;
        }

        /// <summary>
        /// The player spawn nodes of the revealed rooms, room by room in reveal order.
        /// </summary>
        public PoolableList<Node> PoolPlayerSpawns(out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var room in RevealedRoomsContext.RevealedRooms)
            {
                foreach (var spawn in room.PlayerSpawns)
                {
                    var cell = room.Origin + spawn;
                    nodes.AddNotNullNoDuplicate(GetNode(new Vector3Int(cell.x, cell.y, 0)));
                }
            }
            return poolable;
        }

        /// <summary>
        /// The special spawn points of the kind, in the rooms' reveal order.
        /// </summary>
        public PoolableList<Node> PoolSpecialSpawnPoints(SpecialSpawnData type, bool revealedOnly, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            using (PoolSpecialSpawnPointDirections(type, revealedOnly, out var directions))
            {
                nodes.AddRange(directions.Keys);
            }
            return poolable;
        }

        public PoolableDictionary<Node, EDirection> PoolSpecialSpawnPointDirections(SpecialSpawnData type, bool revealedOnly, out Dictionary<Node, EDirection> directions)
        {
            var poolable = PoolableDictionary<Node, EDirection>.Pool(out directions);
            using (this.PoolSpecialSpawnDatas(type, revealedOnly, out var spawns))
            {
                foreach (var spawn in spawns)
                {
                    directions[spawn.Key] = spawn.Value.direction;
                }
            }
            return poolable;
        }

        /// <summary>
        /// Exits are the revealed nodes next to a room not revealed yet, and the revealed nodes of
        /// the map's exit zone.
        /// </summary>
        public void FillExits(List<Node> exits)
        {
            foreach (var room in RevealedRoomsContext.RevealedRooms)
            {
                foreach (var node in room.Nodes)
                {
                    for (var direction = EDirection.UP; direction <= EDirection.LEFT; direction++)
                    {
                        var next = TilemapGraph.GetNode(node.Cell + direction.ToOffset());
                        if (next != null && !IsRevealed(next) || _exitZone.Contains(node))
                        {
                            exits.Add(node);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Revealed walkable nodes with no unit, player's body, boss or prop on them.
        /// </summary>
        public PoolableList<Node> PoolAllNodesAvailable(ref List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            using var bossNodes = Boss.IsNotNull() ? Boss.GetNodes(this) : NodeList.Get();
            foreach (var room in RevealedRoomsContext.RevealedRooms)
            {
                foreach (var node in room.Nodes)
                {
                    if (node.Walkable && !node.Extended && !_props.ContainsKey(node) && !bossNodes.Contains(node)
                        && !TryFindCharacterOnNode(node, out _))
                    {
                        nodes.Add(node);
                    }
                }
            }
            return poolable;
        }

        #endregion

        #region Units

        public bool TryGetBoss(out BossInstance boss)
        {
            boss = Boss;
            return boss.IsNotNull();
        }

        public bool HasBoss(BossSheet sheet) => this.TryGetBoss(sheet, out _);

        public bool TryGetEnemyBySheet(EnemySheet sheet, out CharacterInstance unit)
        {
            unit = null;
            foreach (var enemy in _enemyParty.AllInstances)
            {
                if (enemy.IsNotNull() && enemy.EnemySheet == sheet)
                {
                    unit = enemy;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A living enemy unit on the node.
        /// </summary>
        public bool TryFindEnemyOnNode(Node node, ref CharacterInstance unit) => _enemyParty.ContainsNode(node, ref unit);

        /// <summary>
        /// Any unit of either party on the node that is still in the fight, the players' bodies included.
        /// </summary>
        public bool TryFindCharacterOnNode(Node node, out CharacterInstance unit)
        {
            foreach (var party in new[] { _playerParty, _enemyParty })
            {
                foreach (var character in party.Instances)
                {
                    if (character.IsNotNull() && character.CurrentNode == node)
                    {
                        unit = character;
                        return true;
                    }
                }
            }
            unit = null;
            return false;
        }

        /// <summary>
        /// Units of either party standing on the nodes, dead bodies included.
        /// </summary>
        public PoolableList<CharacterInstance> PoolUnitsOnNodes(List<Node> nodes, ref List<CharacterInstance> units)
        {
            var poolable = PoolableList<CharacterInstance>.Pool(out units);
            foreach (var party in new[] { _playerParty, _enemyParty })
            {
                foreach (var character in party.AllInstances)
                {
                    if (character.IsNotNull() && nodes.Contains(character.CurrentNode))
                    {
                        units.Add(character);
                    }
                }
            }
            return poolable;
        }

        #endregion

        #region Props

        public bool HasPropModule<T>(Node node) where T : PropModule => TryFindPropModule<T>(node, out _);

        public PoolableList<T> PoolPropModules<T>(out List<T> modules) where T : PropModule
        {
            var poolable = PoolableList<T>.Pool(out modules);
            foreach (var pair in _props)
            {
                if (IsRevealed(pair.Key))
                {
                    foreach (var module in pair.Value)
                    {
                        if (module is T found && found.IsNotNull())
                        {
                            modules.Add(found);
                        }
                    }
                }
            }
            return poolable;
        }

        public bool TryFindPropModule<T>(Node node, out T module) where T : PropModule
        {
            module = null;
            if (node != null && _props.TryGetValue(node, out var modules))
            {
                module = modules.Find(m => m is T && m.IsNotNull()) as T;
            }
            return module != null;
        }

        #endregion

        #region Moves

        private System.Action<int> _canceledMovement;

        /// <summary>
        /// Calls the listener with the path's hash code each time a move is canceled.
        /// </summary>
        public void ListenCanceledMovement(System.Action<int> listener, bool listen)
        {
            _canceledMovement -= listener;
            if (listen)
            {
                _canceledMovement += listener;
            }
        }

        /// <summary>
        /// Undoes a move: the unit goes back to the path's first node and the listeners are told.
        /// </summary>
        public void CancelMovement(PathContext path)
        {
            path.Owner.SetNode(path.path.Nodes.SafeGet(0));
            _canceledMovement?.Invoke(path.GetHashCode());
        }

        #endregion

        /// <summary>
        /// Redraws the warnings on the tiles; the console shows them with each board print instead.
        /// </summary>
        public void RedrawView()
        {
        }

        /// <summary>
        /// Clears the warnings and previews drawn on the tiles.
        /// </summary>
        public void ClearView()
        {
        }

        public void ClearAllView()
        {
        }

        /// <summary>
        /// Takes a vehicle off the map.
        /// </summary>
        public void RemoveVehicle(CharacterInstance vehicle)
        {
        }
    }
}
