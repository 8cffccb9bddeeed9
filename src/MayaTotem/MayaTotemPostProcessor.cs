/*
 * Flow post-process step that, when the flow's current tactic map holds a Maya Totem boss, gets
 * the configured strategy's routine from the controller. With no map or no such boss, it yields a
 * null routine and returns false.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.MayaTotem
{
    [CreateAssetMenu(fileName = "MayaTotemPostProcessor", menuName = "MetalSlug/Bosses/MayaTotem/MayaTotemPostProcessor")]
    internal class MayaTotemPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private MayaTotemController _controller;
        [SerializeField] private MayaTotemStrategy _strategy;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            var tacticMap = _flow.TacticMap;
            if (tacticMap == null
                || tacticMap.TryGetBoss(out MayaTotemInstance mayaTotem) == false)
            {
                postProcess = null;
                return false;
            }
            return _controller.TryGetStrategyRoutine(tacticMap, mayaTotem, _strategy, out postProcess);
        }
    }
}
