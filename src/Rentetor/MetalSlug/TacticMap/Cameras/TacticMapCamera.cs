using System;
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Cameras
{
    /// <summary>
    /// The map's camera: where it looks, or the transform it follows. A plain stand-in for the
    /// rendering camera: it keeps its focus and moves at once.
    /// </summary>
    public class TacticMapCamera
    {
        public Vector3 Focus { get; private set; }
        public Transform Followed { get; private set; }

        public IEnumerator FocusNode(Node node)
        {
            if (node != null)
            {
                Focus = node.ElevatedPosition;
            }
            yield break;
        }

        /// <summary>
        /// Looks at the node, moved by the offset.
        /// </summary>
        public IEnumerator FocusNode(Node node, Vector2 offset)
        {
            if (node != null)
            {
                Focus = node.ElevatedPosition + (Vector3)offset;
            }
            yield break;
        }

        public IEnumerator FocusPosition(Vector3 position)
        {
            Focus = position;
            yield break;
        }

        /// <summary>
        /// Follows the transform until the scope is disposed.
        /// </summary>
        public FollowScope FollowTargetScope(Transform target, Vector2 offset, bool clamp)
        {
            Followed = target;
            return new FollowScope(this);
        }

        internal void StopFollow() => Followed = null;
    }

    public sealed class FollowScope : IDisposable
    {
        private TacticMapCamera _camera;

        public FollowScope(TacticMapCamera camera) => _camera = camera;

        public void Dispose()
        {
            _camera?.StopFollow();
            _camera = null;
        }
    }
}
