using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A rule that acts after an attack; answers false when it has nothing to do.
    /// </summary>
    public abstract class AttackPostProcessor : ScriptableObject
    {
        internal bool TryPostProcess(AttackContext attack, out IEnumerator postProcess) => PostProcess(attack, out postProcess);

        protected abstract bool PostProcess(AttackContext attack, out IEnumerator postProcess);
    }
}
