using System;
using UnityEngine;

namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// A node as a save keeps it: its coordinates, or nothing.
    /// </summary>
    [Serializable]
    public struct NullableNode
    {
        public bool hasNode;
        public Vector3Int coordinates;

        public NullableNode(Node node)
        {
            hasNode = node != null;
            coordinates = node?.Coordinates ?? default;
        }
    }
}
