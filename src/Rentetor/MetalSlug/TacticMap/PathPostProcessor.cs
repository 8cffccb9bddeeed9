using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A rule that acts after a move; answers false when it has nothing to do.
    /// </summary>
    public abstract class PathPostProcessor : ScriptableObject
    {
        internal bool TryPostProcess(PathContext path, out IEnumerator postProcess) => PostProcess(path, out postProcess);

        protected abstract bool PostProcess(PathContext path, out IEnumerator postProcess);
    }
}
