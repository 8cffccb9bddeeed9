/*
 * Flow post-processor for a boss leaving the map. With no boss on the flow's tactic map it returns
 * false and a null coroutine. Otherwise the controller decides, returning true with an exit
 * sequence only for a dead boss that is still on a node.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
    [CreateAssetMenu(fileName = "AllenONeilLeftMapProcessor", menuName = "MetalSlug/Bosses/Abul and Allen/AllenONeilLeftMapProcessor")]
    internal class AllenONeilLeftMapProcessor : FlowPostProcessor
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

            return _controller.TryLeftMapPostProcess(_flow.TacticMap, boss, out postProcess);
        }
    }
}
