using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    public partial class TacticMapGraph
    {
        public bool TryGetBoss<T>(out T boss) where T : BossInstance
        {
            boss = Boss as T;
            return boss.IsNotNull();
        }

        /// <summary>
        /// The special spawn points of that kind laid on the rooms of the map, in room order.
        /// </summary>
        public void FillSpecialSpawnPoints(SpecialSpawnData type, List<SpecialSpawn> spawns)
        {
            foreach (var room in Rooms)
            {
                foreach (var spawn in room.SpecialSpawns.FindAll(spawn => spawn.type == type))
                {
                    var cell = room.Origin + spawn.position;
                    spawns.Add(new SpecialSpawn { position = new Vector3Int(cell.x, cell.y, 0) });
                }
            }
        }

        /// <summary>
        /// The revealed nodes under the patron's cells, laid from the pivot in the direction.
        /// </summary>
        public void FillAoeNodes(AoEPatron patron, Node pivot, EDirection direction, List<Node> nodes)
        {
            using (PoolableList<Vector2Int>.Pool(out var cells))
            {
                patron.FillCells(pivot.Cell, direction, cells);
                foreach (var cell in cells)
                {
                    var node = GetNode(new Vector3Int(cell.x, cell.y, 0));
                    if (node != null)
                    {
                        nodes.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// A revealed walkable node with no unit, player's body, boss or prop on it.
        /// </summary>
        public bool IsNodeFree(Node node)
        {
            if (!IsRevealed(node) || !node.Walkable || node.Extended || _props.ContainsKey(node)
                || TryFindCharacterOnNode(node, out _))
            {
                return false;
            }
            using var bossNodes = Boss.IsNotNull() ? Boss.GetNodes(this) : NodeList.Get();
            return !bossNodes.Contains(node);
        }

        public void FillAllNodesAvailable(List<Node> nodes)
        {
            List<Node> available = null;
            using (PoolAllNodesAvailable(ref available))
            {
                nodes.AddRange(available);
            }
        }
    }
}
