using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Runs the attack post-processors, in list order, once an attack has been dealt.
    /// </summary>
    [CreateAssetMenu(fileName = "AttackPostProcess", menuName = "MetalSlug/Attack/AttackPostProcess")]
    public class AttackPostProcess : ScriptableObject
    {
        [SerializeField] private List<AttackPostProcessor> _processors = new();

        public IEnumerator PostProcess(AttackContext attack)
        {
            foreach (var processor in _processors)
            {
                if (processor.TryPostProcess(attack, out var routine))
                {
                    yield return routine;
                }
            }
        }
    }
}
