/*
 * A flow post-processing asset that, when the flow's tactic map holds a boss, hands back the boss
 * table's preparation coroutine for the flow to run afterwards.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    [CreateAssetMenu(fileName = "ActivateBossFlowPostProcessor", menuName = "MetalSlug/Bosses/Flow/ActivateBossFlowPostProcessor")]
    public class ActivateBossFlowPostProcessor : FlowPostProcessor
    {

        [SerializeField]
        TacticMapFlowManager _flow;

        [SerializeField]
        BossTable _table;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            if (_flow.TacticMap.TryGetBoss(out var boss))
            {
                postProcess = _table.Prepare(boss);
                // A null coroutine from Prepare means there is nothing to run, so false is
                // returned and postProcess stays null.
                return postProcess != null;
            }
            postProcess = null; return false;
        }
    }
}
