using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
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
        public List<TacticMapRoom> RevealedRooms { get; } = new();
    }

    /// <summary>
    /// The battle map: rooms and their nodes, the props on them, the two parties and the boss.
    /// Only nodes of revealed rooms take part in the fight.
    /// </summary>
    public class TacticMapGraph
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

        #region Rooms

        public void Reveal(TacticMapRoom room)
        {
            if (Rooms.Contains(room))
            {
                RevealedRoomsContext.RevealedRooms.AddNotNullNoDuplicate(room);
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
            RevealedRoomsContext.RevealedRooms.Remove(room);
        }

        /// <summary>
        /// Puts a new room and its nodes and props on the map, not revealed yet.
        /// </summary>
        public void AddRoom(TacticMapRoom room)
        {
            Rooms.Add(room);
            AddNodes(room);
        }

        private void AddNodes(TacticMapRoom room)
        {
            for (int x = 0; x < room.Size.x; x++)
            {
                for (int y = 0; y < room.Size.y; y++)
                {
                    var local = new Vector2Int(x, y);
                    var tile = room.Tiles.Find(t => t.position == local);
                    var cell = room.Origin + local;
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
        /// The revealed node that many steps away in the direction, or null past the edge.
        /// </summary>
        public Node DistantNeighbour(Node node, EDirection direction, int distance)
        {
            if (node == null)
            {
                return null;
            }
            var cell = node.Cell + direction.ToOffset() * distance;
            return GetNode(new Vector3Int(cell.x, cell.y, 0));
        }

        public bool IsExtendedNode(Node node) => node.Extended;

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
        /// Revealed walkable nodes with no unit, body, boss or prop on them.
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

        public bool HasBoss(BossSheet sheet) => TryGetBoss(out var boss) && boss.Sheet == sheet;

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
        public bool TryFindEnemyOnNode(Node node, ref CharacterInstance unit)
        {
            foreach (var enemy in _enemyParty.AllInstances)
            {
                if (enemy.IsNotNull() && enemy.Alive && enemy.CurrentNode == node)
                {
                    unit = enemy;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any unit of either party on the node, dead bodies included.
        /// </summary>
        public bool TryFindCharacterOnNode(Node node, out CharacterInstance unit)
        {
            foreach (var party in new[] { _playerParty, _enemyParty })
            {
                foreach (var character in party.AllInstances)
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
    }
}
