using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A room of the map: a rectangle of tiles at its origin, with the tiles that differ listed, and
    /// the spawn points of the bosses that may start in it and the enemies placed in it.
    /// </summary>
    public class TacticMapRoom : MonoBehaviour
    {
        [Serializable]
        public class STile
        {
            public Vector2Int position;
            public int height;
            public bool walkable = true;
            public bool extended;
            public bool exit;
            public GameObject prop;
        }

        /// <summary>
        /// A special spawn point of a kind, on a cell of the room.
        /// </summary>
        [Serializable]
        public class SSpecialSpawn
        {
            public SpecialSpawnData type;
            public Vector2Int position;
            public EDirection direction;
            public int id;
            public List<int> nextIds = new();
        }

        [Serializable]
        public class SBossSpawn
        {
            public BossSheet boss;
            public Vector3Int position;
            public EDirection direction;
        }

        /// <summary>
        /// An enemy placed on a cell of the room, spawned with the room.
        /// </summary>
        [Serializable]
        public class SEnemy
        {
            public EnemySheet sheet;
            public Vector2Int position;
            public EDirection direction;
        }

        [SerializeField] private string _id;
        [SerializeField] private Vector2Int _origin;
        [SerializeField] private Vector2Int _size;
        [SerializeField] private List<STile> _tiles = new();
        [SerializeField] private List<SBossSpawn> _bossSpawns = new();
        [SerializeField] private List<SSpecialSpawn> _specialSpawns = new();
        [SerializeField] private List<Vector2Int> _playerSpawns = new();
        [SerializeField] private List<SEnemy> _enemies = new();

        private static int _instantReveals;

        public string Id => _id;

        /// <summary>
        /// The tilemaps of the room's drawn part.
        /// </summary>
        public IEnumerable<RoomTilemap> Tilemaps => TryGetComponent(out Room room) ? room.AllTilemaps : new List<RoomTilemap>();
        internal List<SSpecialSpawn> SpecialSpawns => _specialSpawns;
        /// <summary>
        /// The cells (from the room's origin) where players are put when they arrive in the room.
        /// </summary>
        internal List<Vector2Int> PlayerSpawns => _playerSpawns;

        /// <summary>
        /// Rooms reveal at once, without their drop, while the scope is open.
        /// </summary>
        public static IDisposable ForceInstantRevealScope()
        {
            _instantReveals++;
            return new ActionScope(() => _instantReveals--);
        }

        /// <summary>
        /// The rooms do not show the boss while the scope is open.
        /// </summary>
        public static IDisposable LockShowBossScope()
        {
            return new SDisposableDummy();
        }

        public static bool InstantReveal => _instantReveals > 0;

        public PoolableList<Node> PoolNodes(out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            nodes.AddRange(Nodes);
            return poolable;
        }

        public void FillNodesInRoom(List<Node> nodes) => nodes.AddRange(Nodes);

        /// <summary>
        /// The node in the middle of the room, the one the camera looks at.
        /// </summary>
        public Node GetFocusNode(TacticMapGraph graph)
        {
            var center = _origin + new Vector2Int(_size.x / 2, _size.y / 2);
            return graph.GetNode(new Vector3Int(center.x, center.y, 0), true) ?? Nodes.SafeGet(0);
        }

        public void HideUnits()
        {
        }

        public System.Collections.IEnumerator RevealUnits()
        {
            yield break;
        }

        public void SetShadows(bool toggle)
        {
        }

        /// <summary>
        /// Places the room on the map before its nodes are made.
        /// </summary>
        internal void SetOrigin(Vector2Int origin) => _origin = origin;

        /// <summary>
        /// The room's nodes, once a map is built with it.
        /// </summary>
        public List<Node> Nodes { get; } = new();

        internal Vector2Int Origin => _origin;
        internal Vector2Int Size => _size;
        internal List<STile> Tiles => _tiles;
        internal List<SEnemy> Enemies => _enemies;

        /// <summary>
        /// Shows the room's tiles, at once or by their appear animation (a placeholder that ends at
        /// once).
        /// </summary>
        public void Show(bool animate = false)
        {
        }

        public void Hide()
        {
        }

        public bool TryGetBossSpawnPoints(BossSheet boss, out SBossSpawn spawn, out EDirection direction)
        {
            spawn = _bossSpawns.Find(s => s.boss == boss);
            direction = spawn?.direction ?? EDirection.None;
            return spawn != null;
        }


        public override string ToString() => $"room {_id}";
    }

    public static class TacticMapRoomExtensions
    {
        /// <summary>
        /// The nodes of every room of the list.
        /// </summary>
        public static PoolableList<Node> PoolNodes(this List<TacticMapRoom> rooms, ref List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var room in rooms)
            {
                nodes.AddRange(room.Nodes);
            }
            return poolable;
        }
    }
}
