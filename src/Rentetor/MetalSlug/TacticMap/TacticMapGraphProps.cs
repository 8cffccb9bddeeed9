using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The props put on the map from tiles, and the lookups by coordinates and tilemap name.
    /// </summary>
    public partial class TacticMapGraph
    {
        /// <summary>
        /// Puts the prop on its nodes (again): they are no longer free and the prop's modules are found
        /// there.
        /// </summary>
        internal void AddProp(Prop prop)
        {
            foreach (var node in prop.Nodes)
            {
                if (!_props.TryGetValue(node, out var modules))
                {
                    _props[node] = modules = new List<PropModule>();
                }
                foreach (var module in prop.GetComponents<PropModule>())
                {
                    modules.AddNotNullNoDuplicate(module);
                }
            }
        }

        /// <summary>
        /// The props of the tile standing on the map.
        /// </summary>
        public PoolableList<Prop> PoolPropsWithTile(MsTile tile, out List<Prop> props)
        {
            var poolable = PoolableList<Prop>.Pool(out props);
            foreach (var modules in _props.Values)
            {
                foreach (var module in modules)
                {
                    if (module is Prop prop && prop.IsNotNull() && prop.Tile == tile)
                    {
                        props.AddNotNullNoDuplicate(prop);
                    }
                }
            }
            return poolable;
        }

        /// <summary>
        /// Takes the prop off the map: its nodes are freed, its tilemap shows the tiles it covered
        /// again, and its object is turned off.
        /// </summary>
        public void DeactivateProp(Prop prop)
        {
            for (int i = 0; i < prop.Nodes.Count; i++)
            {
                var node = prop.Nodes[i];
                if (_props.TryGetValue(node, out var modules))
                {
                    modules.RemoveAll(module => module.gameObject == prop.gameObject);
                    if (modules.Count == 0)
                    {
                        _props.Remove(node);
                    }
                }
                if (prop.Tilemap != null)
                {
                    prop.Tilemap.SetTile(TilemapCell(node), prop.Fallbacks.SafeGet(i));
                }
            }
            prop.Active = false;
            prop.gameObject.SetActive(false);
        }

        /// <summary>
        /// The tilemap of that name in the room of the node (its child object of that name).
        /// </summary>
        public bool TryGetTilemapByNameOnNode(Node node, string name, out Tilemap tilemap)
        {
            tilemap = null;
            var room = GetRoom(node);
            if (room == null)
            {
                return false;
            }
            foreach (var candidate in room.GetComponentsInChildren<Tilemap>(true))
            {
                if (candidate.gameObject.name == name)
                {
                    tilemap = candidate;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The revealed node on the cell of the coordinates, whatever its height.
        /// </summary>
        public Node GetNodeAt2DCoordinates(Vector3Int coordinates) => GetNode(coordinates);

        public IEnumerator FocusNode(TacticMapFlowManager flow, Node node) => flow.FocusNode(node);

        /// <summary>
        /// The tilemap cell of a node: tilemaps are laid on the map's cells, at height 0.
        /// </summary>
        internal static Vector3Int TilemapCell(Node node) => new(node.Cell.x, node.Cell.y, 0);
    }
}
