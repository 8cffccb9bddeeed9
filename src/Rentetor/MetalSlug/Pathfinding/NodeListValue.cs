using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// An asset holding a list of nodes at run time, shared by the code that writes it and the
    /// weapons that read it. The list is set from its synchronizing until it is cleared, even empty.
    /// </summary>
    [CreateAssetMenu(fileName = "NodeListValue", menuName = "MetalSlug/Values/NodeListValue")]
    public class NodeListValue : ScriptableObject
    {
        private readonly Nodes _value = new();

        public Nodes GetValue => _value;

        public void Clear() => _value.Clear();

        /// <summary>
        /// The list, knowing whether it was set since it was last cleared.
        /// </summary>
        public class Nodes : List<Node>
        {
            public bool IsSet { get; private set; }

            /// <summary>
            /// Makes the list hold the source's nodes, and set.
            /// </summary>
            public void Synchronize(List<Node> source)
            {
                Rentetor.Tools.ListExtensions.Synchronize(this, source);
                IsSet = true;
            }

            public new void Clear()
            {
                base.Clear();
                IsSet = false;
            }
        }
    }
}
