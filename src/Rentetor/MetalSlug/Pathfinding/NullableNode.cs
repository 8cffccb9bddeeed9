using System;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// A node kept in save data by its coordinates, or no node.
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

        /// <summary>
        /// The node of the map at the coordinates, rooms not revealed included; null when no node
        /// was kept.
        /// </summary>
        public Node GetNode(TacticMapGraph graph) => hasNode ? graph.GetNode(coordinates, true) : null;
    }
}
