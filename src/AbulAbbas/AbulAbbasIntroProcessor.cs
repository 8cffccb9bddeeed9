/*
 * Flow post-processor that hands over the boss intro coroutine. When the map has no boss it
 * reports nothing to run. Otherwise it always returns true, and the controller's routine itself
 * may end immediately if the unit is missing, dead or gone.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;
using UnityEngine.Events;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
    #region ASSET CREATION
    [CreateAssetMenu(fileName = nameof(AbulAbbasIntroProcessor), menuName = "MetalSlug/Bosses/Abul and Allen/" + nameof(AbulAbbasIntroProcessor))]
    #endregion
    internal class AbulAbbasIntroProcessor : FlowPostProcessor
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

            // The routine is only created here; whoever receives the out value iterates it.
            postProcess = _controller.PlayIntroPostProcess(_flow.TacticMap, boss);
            return true;
        }
        #endregion
    }
}
