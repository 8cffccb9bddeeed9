/*
 * Hooks pathfinding into this boss's sound detection. It acts only when detection is active on the
 * path's graph, the path has nodes and its target passes IsValidTarget. In that case it registers
 * a cancel listener on the graph, pushes the path's hash on a stack, and returns a coroutine that
 * sets the point of interest from the owner's current node. When the graph reports a canceled
 * movement whose hash matches the top of the stack, that point of interest is popped.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.ScriptableObjects;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    [CreateAssetMenu(fileName = nameof(AeshiNeroSoundDetectionPathPostProcessor), menuName = "MetalSlug/" + nameof(Bosses) + "/" + nameof(AeshiNero) + "/" + nameof(AeshiNeroSoundDetectionPathPostProcessor))]
    internal class AeshiNeroSoundDetectionPathPostProcessor : PathPostProcessor
    {
        [SerializeField]
        private bool _disabled;

        [SerializeField]
        private AeshiNeroSoundDetection _soundDetection;

        /// <summary>
        /// Created on first use, so the serialized asset needs no setup; the capacity of 100 only
        /// presizes it.
        /// </summary>
        private Stack<int> PathHashCodes => _pathHashCodes ??= new Stack<int>(100);
        private Stack<int> _pathHashCodes;

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            postProcess = null;

            if (_disabled || !_soundDetection.IsActive(path.Graph))
            {
                return false;
            }

            if (path.path.Nodes.Count == 0)
            {
                return false;
            }

            if (!ValidDestination(path))
            {
                return false;
            }

            var graph = path.Graph;
            graph.ListenCanceledMovement(OnPathCanceled, true);
            PathHashCodes.Push(path.GetHashCode());
            postProcess = _soundDetection.SetCurrentPointOfInterest(graph, path.Owner.CurrentNode);

            return true;
        }

        private bool ValidDestination(PathContext path)
        {
            var destination = path.path.Target;
            return _soundDetection.IsValidTarget(path.Graph, destination);
        }

        private void OnPathCanceled(int pathHashCode)
        {
            if (PathHashCodes.Count > 0 && PathHashCodes.Peek() == pathHashCode)
            {
                _soundDetection.PopPointOfInterest();
            }
        }
    }
}
