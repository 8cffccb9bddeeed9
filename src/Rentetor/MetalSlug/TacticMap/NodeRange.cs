using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A pooled group of nodes shown together on the map (a warned zone); its views are told when
    /// it changes.
    /// </summary>
    public class NodeRange : List<Node>, IDisposable
    {
        private Action<NodeRange> _onUpdate;

        public static NodeRange Get() => StaticPooler<NodeRange>.Get();

        public void RegisterUpdateCallback(Action<NodeRange> callback, bool register)
        {
            if (register)
            {
                _onUpdate += callback;
            }
            else
            {
                _onUpdate -= callback;
            }
        }

        public void CallUpdateCallback() => _onUpdate?.Invoke(this);

        public void Dispose()
        {
            Clear();
            _onUpdate = null;
            StaticPooler<NodeRange>.Release(this);
        }
    }
}
