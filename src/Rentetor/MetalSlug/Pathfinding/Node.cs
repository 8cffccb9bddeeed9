using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// One tile of the map: its cell (x, y) and height (z).
    /// </summary>
    public class Node
    {
        public Node(Vector3Int coordinates, bool walkable, bool extended)
        {
            Coordinates = coordinates;
            Walkable = walkable;
            Extended = extended;
        }

        public Vector3Int Coordinates { get; }
        public Vector2Int Cell => new(Coordinates.x, Coordinates.y);
        public bool Walkable { get; }
        /// <summary>
        /// A node that only extends a room's edge; attacks and spawns leave it out.
        /// </summary>
        public bool Extended { get; }

        /// <summary>
        /// Set once the node's room has left the map.
        /// </summary>
        public bool Deactivated { get; internal set; }

        public Vector3 Position => new(Coordinates.x, Coordinates.y, 0);
        public Vector3 ElevatedPosition => new(Coordinates.x, Coordinates.y, Coordinates.z);

        /// <summary>
        /// Grid distance: steps along x plus steps along y.
        /// </summary>
        public int Distance(Node other)
            => Mathf.Abs(Coordinates.x - other.Coordinates.x) + Mathf.Abs(Coordinates.y - other.Coordinates.y);

        /// <summary>
        /// On the same row or column as the other node.
        /// </summary>
        public bool IsAligned(Node other)
            => other != null && (Coordinates.x == other.Coordinates.x || Coordinates.y == other.Coordinates.y);

        /// <summary>
        /// The grid direction that leads from the other node towards this one, along the longer
        /// axis when the two are not aligned.
        /// </summary>
        public EDirection DirectionFromNotAligned(Node from) => NodeExtensions.DirectionTo(from, this);

        public int z => Coordinates.z;
        /// <summary>
        /// The cell at ground height, the same for every node stacked on it.
        /// </summary>
        public Vector3Int BaseCoordinates => new(Coordinates.x, Coordinates.y, 0);
        /// <summary>
        /// Takes the node out of the fight; it stays on the map (a boss stands over it).
        /// </summary>
        public void Deactivate(bool redraw) => Deactivated = true;

        /// <summary>
        /// On the same cell as the coordinates, whatever the heights.
        /// </summary>
        public bool Check2DCoordinates(Vector3Int coordinates) => Coordinates.x == coordinates.x && Coordinates.y == coordinates.y;

        public EDirection DirectionToNotAligned(Node target) => NodeExtensions.DirectionTo(this, target);
        /// <summary>
        /// The node's height above the ground.
        /// </summary>
        public int Elevation() => Coordinates.z;

        /// <summary>
        /// The node's height, as the totems' tilemaps count it: its elevation.
        /// </summary>
        public int GetAltitude() => Elevation();

        /// <summary>
        /// On the same cell as the other node, whatever the heights.
        /// </summary>
        public bool Match2D(Node other) => other != null && Cell == other.Cell;

        public override string ToString() => $"({Coordinates.x}, {Coordinates.y})";
    }

    public static class NodeExtensions
    {
        /// <summary>
        /// The smallest cell box holding every node, heights included.
        /// </summary>
        public static Rentetor.Tools.SDisposableDummy GetBounds(this List<Node> nodes, ref BoundsInt bounds)
        {
            if (nodes.Count == 0)
            {
                bounds = default;
                return default;
            }
            Vector3Int min = nodes[0].Coordinates, max = nodes[0].Coordinates;
            foreach (var node in nodes)
            {
                var c = node.Coordinates;
                min = new Vector3Int(Mathf.Min(min.x, c.x), Mathf.Min(min.y, c.y), Mathf.Min(min.z, c.z));
                max = new Vector3Int(Mathf.Max(max.x, c.x), Mathf.Max(max.y, c.y), Mathf.Max(max.z, c.z));
            }
            bounds = new BoundsInt(min, max - min + Vector3Int.one);
            return default;
        }

        public static EDirection DirectionTo(Node from, Node to)
        {
            int dx = to.Coordinates.x - from.Coordinates.x;
            int dy = to.Coordinates.y - from.Coordinates.y;
            if (dx == 0 && dy == 0)
            {
                return EDirection.None;
            }
            if (Mathf.Abs(dx) >= Mathf.Abs(dy))
            {
                return dx > 0 ? EDirection.RIGHT : EDirection.LEFT;
            }
            return dy > 0 ? EDirection.UP : EDirection.DOWN;
        }
    }

    /// <summary>
    /// A pooled list of nodes handed out by the bosses; disposing it gives it back.
    /// </summary>
    public class NodeList : List<Node>, System.IDisposable
    {
        private static readonly Stack<NodeList> _pool = new();

        public static NodeList Get() => _pool.Count > 0 ? _pool.Pop() : new NodeList();

        public void Dispose()
        {
            Clear();
            if (!_pool.Contains(this))
            {
                _pool.Push(this);
            }
        }
    }
}
