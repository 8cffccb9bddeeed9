/*
 * Flow post-processor for the boss intro. When the flow's tactic map has a boss, it returns true
 * with the controller's intro coroutine. With no boss it returns false and a null coroutine, and
 * the intro coroutine itself skips bosses that are dead or gone.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
    [CreateAssetMenu(fileName = "AllenONeilIntroProcessor", menuName = "MetalSlug/Bosses/Abul and Allen/AllenONeilIntroProcessor")]
    public class AllenONeilIntroProcessor : FlowPostProcessor
    {
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] AllenONeilController _controller;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            if (!_flow.TacticMap.TryGetBoss(out var boss))
            {
                postProcess = null;
                return false;
            }

            postProcess = _controller.PlayIntroPostProcess(_flow.TacticMap, boss);
            return true;
        }
    }
}
