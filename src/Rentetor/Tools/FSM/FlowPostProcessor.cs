using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// One processor of a flow step; answers false when it has nothing to run.
    /// </summary>
    public abstract class FlowPostProcessor : ScriptableObject
    {
        internal bool TryPostProcess(out IEnumerator postProcess) => PostProcess(out postProcess);

        protected abstract bool PostProcess(out IEnumerator postProcess);
    }
}
