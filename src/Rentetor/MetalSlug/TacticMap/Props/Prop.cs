using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// A prop put on the map from a tile: it draws its tile on a tilemap of the room over the tiles
    /// it covers (its fallbacks, drawn again when it goes) and takes its nodes.
    /// </summary>
    public class Prop : PropModule
    {
        public Node Origin { get; internal set; }
        public List<Node> Nodes { get; } = new();
        public MsTile Tile { get; internal set; }
        public Tilemap Tilemap { get; internal set; }
        /// <summary>
        /// The tiles the prop covers on its tilemap, one per node (null where there was none).
        /// </summary>
        public List<TileBase> Fallbacks { get; } = new();
        public bool Active { get; internal set; }
    }

    /// <summary>
    /// What a save keeps of a prop: its nodes (the origin first) and the tiles it covers.
    /// </summary>
    [System.Serializable]
    public class PropData
    {
        public List<Vector3Int> nodes = new();
        public List<TileBase> fallbacks = new();

        public PropData()
        {
        }

        public PropData(Prop prop)
        {
            foreach (var node in prop.Nodes)
            {
                nodes.Add(node.Coordinates);
            }
            fallbacks.AddRange(prop.Fallbacks);
        }
    }
}
