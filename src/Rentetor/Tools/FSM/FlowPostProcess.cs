using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// A step of the flow: runs each processor that has something to do, in list order.
    /// </summary>
    [CreateAssetMenu(fileName = "FlowPostProcess", menuName = "Rentetor/FSM/FlowPostProcess")]
    public class FlowPostProcess : ScriptableObject
    {
        [SerializeField] private List<FlowPostProcessor> _processors = new();

        /// <summary>
        /// Starts the step at once; yield the handle to wait for its end.
        /// </summary>
        public WaitForRentetorCoroutine PostProcess() => CoroutineHelper.StartCoroutine(Run());

        private IEnumerator Run()
        {
            foreach (var processor in _processors)
            {
                if (processor.TryPostProcess(out var routine))
                {
                    yield return routine;
                }
            }
        }
    }
}
