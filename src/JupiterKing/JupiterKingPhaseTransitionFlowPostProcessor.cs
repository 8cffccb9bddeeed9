using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    /// <summary>
    /// The mission's step after a phase: the phase's boss dies (ended at once when the step is
    /// asked for while he lives), the scene's transition views play, then the controller's phase
    /// transition, and the next phase's start once it brought a new boss.
    /// </summary>
    [CreateAssetMenu(fileName = "JupiterKingPhaseTransitionFlowPostProcessor", menuName = "MetalSlug/Bosses/Jupiter King/JupiterKingPhaseTransitionFlowPostProcessor")]
    public class JupiterKingPhaseTransitionFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private JupiterKingController _controller;
        [SerializeField] private FlowPostProcess _nextPhaseStart;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = _flow.TacticMap.TryGetBoss(out var boss) ? Run(boss) : null;
            return postProcess != null;
        }

        private IEnumerator Run(BossInstance boss)
        {
            if (boss.Alive)
            {
                yield return boss.TakeDamage(boss.HealthPoints, boss.CurrentDirection, null);
            }
            foreach (var view in Object.FindObjectsOfType<TransitionView>())
            {
                yield return view.Run();
            }
            yield return _controller.PhaseTransition();
            if (_flow.TacticMap.Boss != boss)
            {
                yield return _nextPhaseStart.PostProcess();
            }
        }
    }
}
