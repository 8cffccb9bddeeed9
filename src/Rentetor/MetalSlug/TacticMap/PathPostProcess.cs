/*
 * Runs the move's post-processors in list order and waits on the routine of each one that accepts
 * the path. A processor that answers false adds nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Runs the path post-processors, in list order, once a move has ended.
    /// </summary>
    [CreateAssetMenu(fileName = "PathPostProcess", menuName = "MetalSlug/Path/PathPostProcess")]
    public class PathPostProcess : ScriptableObject
    {
        [SerializeField] private List<PathPostProcessor> _processors = new();

        public IEnumerator PostProcess(PathContext path)
        {
            foreach (var processor in _processors)
            {
                // Yielding the routine makes the next processor wait until this one has finished.
                if (processor.TryPostProcess(path, out var routine))
                {
                    yield return routine;
                }
            }
        }
    }
}
