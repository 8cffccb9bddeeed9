using System;
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Cameras
{
    /// <summary>
    /// The map's camera: where it looks, or the transform it follows. A plain stand-in for the
    /// rendering camera: it keeps its focus and moves at once.
    /// </summary>
    public class TacticMapCamera : MonoBehaviour
    {
        public Vector3 FocusPosition { get; private set; }
        public Transform Followed { get; private set; }
        public bool HasMoveTarget => false;

        public const int DefaultPPU = 100;

        private int _locks;

        public IEnumerator FocusNode(Node node) => FocusNode(node, Vector2.zero);

        /// <summary>
        /// Looks at the node, moved by the offset.
        /// </summary>
        public IEnumerator FocusNode(Node node, Vector2 offset)
        {
            if (node != null)
            {
                Focus(node.ElevatedPosition + (Vector3)offset, false);
            }
            yield break;
        }

        /// <summary>
        /// Moves the focus to the position, unless the camera is locked.
        /// </summary>
        public void Focus(Vector3 position, bool instant)
        {
            if (_locks == 0)
            {
                FocusPosition = position;
            }
        }

        /// <summary>
        /// Centres on the followed target, or on the current focus, moved by the offset.
        /// </summary>
        public IEnumerator FocusCenter(Vector2 offset = default)
        {
            var center = Followed != null ? Followed.position : FocusPosition;
            Focus(center + (Vector3)offset, false);
            yield break;
        }

        public void ExpandBounds()
        {
        }

        public void ResetBounds()
        {
        }

        public IDisposable OverrideLerpDuration(float duration) => OverrideZoom(duration);

        /// <summary>
        /// The zoom's lerp takes the duration while the scope is open.
        /// </summary>
        public IDisposable OverrideZoom(float duration)
        {
            return new SDisposableDummy();
        }

        /// <summary>
        /// The focus stays where it is while the scope is open.
        /// </summary>
        public IDisposable LockScope()
        {
            _locks++;
            return new ActionScope(() => _locks--);
        }

        public IEnumerator PPURoutine(int ppu)
        {
            yield break;
        }

        public IEnumerator ResetPPU() => PPURoutine(DefaultPPU);

        public FollowScope FollowTargetScope(Transform target) => FollowTargetScope(target, Vector2.zero, true);

        /// <summary>
        /// Forgets the target followed before a reveal, so the next focus is not pulled back to it.
        /// </summary>
        public void ResetTargetBeforeReveal() => Followed = null;

        /// <summary>
        /// Follows the transform until the scope is disposed.
        /// </summary>
        public FollowScope FollowTargetScope(Transform target, Vector2 offset, bool lockCamera)
        {
            Followed = target;
            return new FollowScope(this);
        }

        public void FocusImmediate(Vector3 position) => Focus(position, true);
    }

    public sealed class FollowScope : IDisposable
    {
        private TacticMapCamera _camera;

        public FollowScope(TacticMapCamera camera) => _camera = camera;

        public void Dispose()
        {
            _camera?.ResetTargetBeforeReveal();
            _camera = null;
        }
    }
}
