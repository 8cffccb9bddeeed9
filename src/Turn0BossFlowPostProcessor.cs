/*
 * After the flow step, runs the boss table's Turn0 sequence if the tactic map has a boss. It
 * reports false when there is no boss.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
	[CreateAssetMenu(fileName = "Turn0BossFlowPostProcessor", menuName = "MetalSlug/Bosses/Flow/Turn0BossFlowPostProcessor")]
	public class Turn0BossFlowPostProcessor : FlowPostProcessor
	{
		[SerializeField] private TacticMapFlowManager _flow;
		[SerializeField] private BossTable _table;

		protected override bool PostProcess(out IEnumerator postProcess)
		{
			if(_flow.TacticMap.TryGetBoss(out var boss))
			{
				postProcess = _table.Turn0(boss);
				// Reports true only when the table returned a sequence, and false when its lookup
				// produced none.
				return (postProcess is not null);
			}
			else
			{
				postProcess = default;
				return false;
			}
		}
	}
}
