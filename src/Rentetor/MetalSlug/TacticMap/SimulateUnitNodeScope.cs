using System;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Puts the unit on the node while the scope is open, to compute what it would do from there,
    /// then back on its own node.
    /// </summary>
    public class SimulateUnitNodeScope : IDisposable
    {
        private CharacterInstance _unit;
        private Node _node;

        public static SimulateUnitNodeScope Pool(CharacterInstance unit, Node node)
        {
            var scope = StaticPooler<SimulateUnitNodeScope>.Get();
            scope._unit = unit;
            scope._node = unit.CurrentNode;
            unit.SetNode(node);
            return scope;
        }

        public void Dispose()
        {
            _unit?.SetNode(_node);
            _unit = null;
            _node = null;
            StaticPooler<SimulateUnitNodeScope>.Release(this);
        }
    }
}
