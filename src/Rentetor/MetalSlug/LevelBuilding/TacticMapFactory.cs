using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// Puts units on the map.
    /// </summary>
    [CreateAssetMenu(fileName = "TacticMapFactory", menuName = "MetalSlug/LevelBuilding/TacticMapFactory")]
    public class TacticMapFactory : ScriptableObject
    {
        [SerializeField] private CharacterParty _enemyParty;

        /// <summary>
        /// Makes a unit of the sheet on the node, facing the direction, and adds it to the enemies
        /// (as an assist when asked); on a node that holds a unit already it makes none and warns.
        /// </summary>
        public IEnumerator SpawnEnemy(TacticMapGraph graph, EnemySheet sheet, Node node, EDirection direction, bool isAssist = false)
        {
            if (node != null && graph.TryFindCharacterOnNode(node, out var occupant))
            {
                Debug.LogWarning($"{sheet.name} not spawned on {node}: {occupant.name} stands there");
                yield break;
            }
            var unit = Object.Instantiate(sheet.Prefab);
            unit.name = sheet.name;
            unit.Init(sheet, node, direction);
            _enemyParty.Add(unit, isAssist);
        }

        /// <summary>
        /// The same, at the given enemy level.
        /// </summary>
        public IEnumerator SpawnEnemy(TacticMapGraph graph, EnemySheet sheet, Node node, EDirection direction, int level)
        {
            int count = _enemyParty.AllInstances.Count;
            yield return SpawnEnemy(graph, sheet, node, direction);
            if (_enemyParty.AllInstances.Count > count)
            {
                _enemyParty.AllInstances[^1].SetEnemyLevel(level);
            }
        }

        /// <summary>
        /// Shows the unit and plays the animation after the delay in frames.
        /// </summary>
        public IEnumerator RevealEnemyWithAnim(CharacterInstance unit, string anim, int delay = 0)
        {
            yield return Tick.WaitForFrames(delay);
            unit.View.SetVisible();
            yield return unit.PlayAnim(anim, unit.CurrentDirection);
        }

        /// <summary>
        /// Makes the room of the handle and puts it on the map on its own cells, drawn moved by the
        /// offset, as a revealed room of its own (joined to no other; it may stand over another);
        /// it shows at once only when asked, otherwise the caller shows it. The enemies placed in
        /// the room are spawned on its nodes.
        /// </summary>
        public IEnumerator ComputeDisjointedRoom(TacticMapGraph graph, RoomHandle handle, Vector3 offset, bool show)
        {
            yield return handle.Load();
            var room = Object.Instantiate(handle.LoadedPrefab).GetComponent<TacticMapRoom>();
            room.transform.position = offset;
            graph.AddRoom(room);
            graph.Reveal(room);
            if (show)
            {
                room.Show(false);
            }
            foreach (var enemy in room.Enemies)
            {
                var cell = room.Origin + enemy.position;
                yield return SpawnEnemy(graph, enemy.sheet, room.Nodes.Find(node => node.Cell == cell), enemy.direction);
            }
        }

        /// <summary>
        /// Makes a prop of the tile on the node, with the modules of the tile's prop object: the
        /// tile is drawn on the tilemap over the tile there (kept as its fallback) and the prop
        /// takes the node. The module settings are the game's and are not read here.
        /// </summary>
        public Prop SpawnProp(TacticMapGraph graph, PropModuleConfigTable configTable, Tilemap tilemap, MsTile tile, Node node)
        {
            var instance = tile.Prop != null ? Object.Instantiate(tile.Prop) : new GameObject();
            instance.name = tile.name;
            var prop = instance.AddComponent<Prop>();
            instance.GetComponent<Destructible>()?.Nodes.Add(node);
            prop.transform.position = node.ElevatedPosition;
            prop.Origin = node;
            prop.Tile = tile;
            prop.Tilemap = tilemap;
            prop.Active = true;
            prop.Nodes.Add(node);
            var cell = TacticMapGraph.TilemapCell(node);
            prop.Fallbacks.Add(tilemap.GetTile(cell));
            tilemap.SetTile(cell, tile);
            graph.AddProp(prop);
            return prop;
        }

        /// <summary>
        /// Gives the prop standing on the saved nodes the tiles it covered when it was saved.
        /// </summary>
        public void RestorePropFallbacks(TacticMapGraph graph, PropData data)
        {
            if (!TryFindSavedProp(graph, data, out var prop))
            {
                return;
            }
            prop.Fallbacks.Clear();
            prop.Fallbacks.AddRange(data.fallbacks);
        }

        /// <summary>
        /// Puts the prop standing on the saved nodes back on all of them, as it was saved.
        /// </summary>
        public IEnumerator RestoreProp(TacticMapGraph graph, PropData data)
        {
            if (!TryFindSavedProp(graph, data, out var prop))
            {
                yield break;
            }
            for (int i = prop.Nodes.Count; i < data.nodes.Count; i++)
            {
                var node = graph.GetNode(data.nodes[i], true);
                if (node != null)
                {
                    prop.Nodes.Add(node);
                    prop.GetComponent<Destructible>()?.Nodes.Add(node);
                }
            }
            graph.AddProp(prop);
        }

        private static bool TryFindSavedProp(TacticMapGraph graph, PropData data, out Prop prop)
        {
            prop = null;
            return data.nodes.Count > 0 && graph.TryFindPropModule(graph.GetNode(data.nodes[0], true), out prop);
        }

        /// <summary>
        /// Takes the room off the map and destroys it.
        /// </summary>
        public void DestroyRoom(TacticMapGraph graph, TacticMapRoom room)
        {
            graph.RemoveRoom(room);
            Object.Destroy(room.gameObject);
        }
    }
}
