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

        public string Id => _id.ToString();
        /// <summary>
        /// The room's nodes, once a map is built with it.
        /// </summary>
        public List<Node> Nodes { get; } = new();

        internal Vector2Int Origin => _origin;
        internal Vector2Int Size => _size;
        internal List<STile> Tiles => _tiles;

        public bool TryGetBossSpawnPoints(BossSheet boss, out SBossSpawn spawn, out EDirection direction)
        {
            spawn = _bossSpawns.Find(s => s.boss == boss);
            direction = spawn?.direction ?? EDirection.None;
            return spawn != null;
        }

        /// <summary>
        /// Whether the room shows; a hidden room still stands on the map.
        /// </summary>
        public bool Visible { get; private set; } = true;
        public bool Shadows { get; private set; } = true;

        /// <summary>
        /// Places the room with its origin on the cell, before its nodes are made.
        /// </summary>
        internal void SetOrigin(Vector2Int origin) => _origin = origin;

        public PoolableList<Node> PoolNodes(out List<Node> nodes) => Nodes.Pool(out nodes);

        public void FillNodesInRoom(List<Node> nodes) => nodes.AddRange(Nodes);

        /// <summary>
        /// The room's node nearest to its middle, the one the camera and the room's warnings use.
        /// </summary>
        public Node GetFocusNode(TacticMapGraph graph)
        {
            var middle = _origin + new Vector2Int(_size.x / 2, _size.y / 2);
            Node focus = null;
            int best = int.MaxValue;
            foreach (var node in Nodes)
            {
                int distance = Mathf.Abs(node.Cell.x - middle.x) + Mathf.Abs(node.Cell.y - middle.y);
                if (distance < best)
                {
                    focus = node;
                    best = distance;
                }
            }
            return focus;
        }

        public void SetShadows(bool shadows) => Shadows = shadows;

        public void Hide() => Visible = false;

        public void Show(bool instant = false) => Visible = true;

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
