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
    /// the spawn points of the bosses that may start in it.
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

        [Serializable]
        public class SBossSpawn
        {
            public BossSheet boss;
            public Vector3Int position;
            public EDirection direction;
        }

        [SerializeField] private int _id;
        [SerializeField] private Vector2Int _origin;
        [SerializeField] private Vector2Int _size;
        [SerializeField] private List<STile> _tiles = new();
        [SerializeField] private List<SBossSpawn> _bossSpawns = new();
        [SerializeField] private List<SpecialSpawn> _specialSpawns = new();
        [SerializeField] private List<Vector2Int> _playerSpawns = new();

        public string Id => _id.ToString();
        /// <summary>
        /// The room's nodes, once a map is built with it.
        /// </summary>
        public List<Node> Nodes { get; } = new();

        internal Vector2Int Origin => _origin;
        internal Vector2Int Size => _size;
        internal List<STile> Tiles => _tiles;
        internal List<SpecialSpawn> SpecialSpawns => _specialSpawns;
        /// <summary>
        /// The cells where players are put when they arrive in the room.
        /// </summary>
        internal List<Vector2Int> PlayerSpawns => _playerSpawns;
        public bool Shown { get; private set; } = true;
        public bool Shadows { get; private set; } = true;

        /// <summary>
        /// Shows the room's tiles, at once or by their appear animation (a placeholder that ends at
        /// once).
        /// </summary>
        public void Show(bool animate) => Shown = true;

        public void SetShadows(bool shadows) => Shadows = shadows;

        /// <summary>
        /// Moves the room before it is put on a map.
        /// </summary>
        internal void Move(Vector2Int offset) => _origin += offset;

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
