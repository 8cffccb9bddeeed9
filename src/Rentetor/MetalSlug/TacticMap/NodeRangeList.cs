using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// An asset holding node ranges at run time, shared by the code that fills it and the views
    /// that show it.
    /// </summary>
    [CreateAssetMenu(fileName = "NodeRangeList", menuName = "MetalSlug/Values/NodeRangeList")]
    public class NodeRangeList : ScriptableObject
    {
        private readonly List<NodeRange> _value = new();
        private Action _onUpdate;

        public List<NodeRange> GetValue => _value;

        public void RegisterUpdateCallback(Action callback, bool register) => EntityExtensions.RegisterCallback(ref _onUpdate, callback, register);

        /// <summary>
        /// Tells the views that the list changed.
        /// </summary>
        public void ForceUpdate() => _onUpdate?.Invoke();
    }
}
