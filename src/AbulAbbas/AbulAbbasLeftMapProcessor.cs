/*
 * Flow post-processor for the boss leaving the map. Unlike the intro processor, it decides up
 * front whether anything runs. It returns true only when the controller builds a sequence, which
 * means the boss unit is dead and still on a node.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
    #region ASSET CREATION
    [CreateAssetMenu(fileName = nameof(AbulAbbasLeftMapProcessor), menuName = "MetalSlug/Bosses/Abul and Allen/" + nameof(AbulAbbasLeftMapProcessor))]
    #endregion
    internal class AbulAbbasLeftMapProcessor : FlowPostProcessor
    {
        #region FIELDS
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AbulAbbasController _controller;
        #endregion

        #region OVERRIDDEN API METHODS
        protected override bool PostProcess(out System.Collections.IEnumerator postProcess)
        {
            if (!_flow.TacticMap.TryGetBoss(out var boss))
            {
                postProcess = null;
                return false;
            }

            return _controller.TryLeftMapPostProcess(boss, out postProcess);
        }
        #endregion
    }
}
