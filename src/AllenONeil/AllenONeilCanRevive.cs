/*
 * A unit may revive only when the tactic map currently holds a boss and the controller's left-map
 * post-process check succeeds for that boss. The check's out value is discarded.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Damage;
using Rentetor.MetalSlug.TacticMap.Flow;
using UnityEngine;
namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
	[CreateAssetMenu(fileName = "AllenONeilCanRevive", menuName = "MetalSlug/Bosses/Abul and Allen/AllenONeilCanRevive")]
	class AllenONeilCanRevive : CanReviveBaseComputer
	{
		[SerializeField]
		TacticMapFlowManager _flow;
		[SerializeField]
		AllenONeilController _controller;
		protected override bool CanRevive(CharacterInstance unit)
		{
			if(!_flow.TacticMap.TryGetBoss(out BossInstance boss)) 
				return false;
			return _controller.TryLeftMapPostProcess(_flow.TacticMap, boss, out _);
		}
	}
}
