using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What the cursor points at: the hovered nodes (one per height on the cell), the one in use,
    /// and the selected unit.
    /// </summary>
    public class NodeSelectorContext
    {
        public TacticMapGraph graph;
        public List<Node> hoveredNodes = new();
        public int currentIndex;
        public Node hovered;
        public CharacterInstance selectedUnit;
    }

    /// <summary>
    /// Picks the hovered node on a cell: every node stacked there, then the modules of the fight
    /// in list order.
    /// </summary>
    [CreateAssetMenu(fileName = "NodeSelector", menuName = "MetalSlug/NodeSelector")]
    public class NodeSelector : ScriptableObject
    {
        [SerializeField] private List<NodeSelectorModule> _modules = new();

        public void Select(NodeSelectorContext context, List<Node> cellNodes)
        {
            context.hoveredNodes.Clear();
            context.hoveredNodes.AddRange(cellNodes);
            context.hovered = cellNodes.Count > 0 ? cellNodes[Mathf.Clamp(context.currentIndex, 0, cellNodes.Count - 1)] : null;
            foreach (var module in _modules)
            {
                module.ComputeHoveredNodes(context);
            }
        }

        public int GetElevation(NodeSelectorContext context, int elevation)
        {
            foreach (var module in _modules)
            {
                elevation = module.ModifyElevation(context, elevation);
            }
            return elevation;
        }
    }
}
