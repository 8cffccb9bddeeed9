/*
 * Runs the totem's landing attack. When the boss has no current node but has a pending jump node,
 * TryGetRoutine hands out a coroutine. That coroutine puts the boss on the jump node and plays a
 * crush attack and then a flame attack there. The crush moves the boss in from an offset, starts
 * the attack after a configurable delay, shakes the camera and pushes each hit character to the
 * closest free tile. The reveal, attack, shake and launch routines run in parallel in a pooled
 * list, and the crush ends only when all of them finish. The save and restore hooks store nothing
 * extra.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.MayaTotem;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.MetalSlug.Bosses.MayaTotem
{
	internal class MayaTotemCrushStrategy : MayaTotemStrategy
	{
		/// <summary>
		/// Length of the reveal move; it also absorbs a negative attack delay, as traced below.
		/// </summary>
		[SerializeField] private FloatValueRef _durationReveal    = new FloatValueRef(1);
		[SerializeField] private Vector3ValueRef _revealOffset    = new Vector3ValueRef(new Vector3(0, 0, 20));
		
		[SerializeField] private FloatValueRef _delayBeforeAttack = new FloatValueRef(0.2f);
		[SerializeField] private MayaTotemAttackContext _attackContext;
		
		[SerializeField] private FloatValueRef _cameraShakeIntensity;
		[SerializeField] private FloatValueRef _cameraShakeDuration;

		[SerializeField] private FloatValueRef _delayBeforeLaunch = new FloatValueRef(0.2f);
		[SerializeField] private FloatValueRef _durationLaunch = new FloatValueRef(0.5f);
		
		internal override bool TryGetRoutine(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, out IEnumerator routine)
		{
			// The routine is offered only when the boss has no current node and a jump is pending;
			// otherwise it returns false with a null routine.
			if (boss.CurrentNode != null || boss.JumpNode == null)
			{
				routine = null;
				return false;
			}

			routine = Run(tacticMap, boss);
			return true;
		}

		internal override IEnumerator Restore(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
		{
			yield break;
		}

		/// <summary>
		/// The save hooks return bossData unchanged, and Restore yields nothing, so this strategy
		/// keeps no saved state.
		/// </summary>
		internal override BossData Save(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
		{
			return bossData;
		}

		internal override IEnumerator RestoreCurrentState(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
		{
			return null;
		}

		internal override BossData SaveCurrentState(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
		{
			return bossData;
		}

		private IEnumerator Run(TacticMapGraph tacticMap, MayaTotemInstance boss)
		{
			Node jumpNode = boss.JumpNode;
			// The pending jump is consumed before the attacks run.
			boss.JumpNode = null;
			boss.SetNode(jumpNode);

			// Any delayed hit left for this weapon is cleared before a new attack with it is
			// built.
			_attackContext.ClearDelayedHit(boss, _attackContext.CrushWeapon);
			using (AttackContext crushAttack = _attackContext.CreateAttack(tacticMap, boss, _attackContext.CrushWeapon, jumpNode))
			{
				yield return _attackContext.PreProcessAttack(crushAttack);
				// The crush replaces the plain PerformAttack that the flame attack uses, adding
				// the reveal and the unit launches.
				yield return PerformCrushAttackWithTargetLaunch(boss, crushAttack);
				yield return _attackContext.ProstProcessAttack(crushAttack);
			}
			
			_attackContext.ClearDelayedHit(boss, _attackContext.FlameWeapon);
			using (AttackContext flamneAttack = _attackContext.CreateAttack(tacticMap, boss, _attackContext.FlameWeapon, jumpNode))
			{
				yield return _attackContext.PreProcessAttack(flamneAttack);
				yield return _attackContext.PerformAttack(flamneAttack);
				yield return _attackContext.ProstProcessAttack(flamneAttack);
			}
		}

		private IEnumerator PerformCrushAttackWithTargetLaunch(MayaTotemInstance boss, AttackContext attack)
		{
			using PoolableList<WaitForRentetorCoroutine> routinesPool = PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines);
			
			Vector3 finalPosition = boss.transform.position;
			// The boss already stands at the jump node, so it is moved out by the offset and
			// slides back over the reveal duration.
			Vector3 initialPosition = finalPosition + _revealOffset;
            		
			boss.transform.position = initialPosition;
			boss.Show();
			routines.StartAndAddRoutine(boss.transform.LerpPosition(_durationReveal, finalPosition));
			
			float realDelayBeforeAttack = _delayBeforeAttack.SafeGetOrDefault();
			// Negative delay means the delay is between the reveal and the attack
			if (realDelayBeforeAttack < 0)
			{
				// Example: a delay of -0.3 with a 1 second reveal waits 0.7, so the attack starts
				// 0.3 before landing; -1.5 gives -0.5, so there is no wait.
				realDelayBeforeAttack += _durationReveal;
				if (realDelayBeforeAttack > 0)
				{
					yield return new RentetorWaitForSeconds(realDelayBeforeAttack);
				}
			}
			else
			{
				yield return new RentetorWaitForSeconds(_delayBeforeAttack);
			}

			routines.StartAndAddRoutine(_attackContext.PerformAttack(attack));
			yield return new RentetorWaitForSeconds(_delayBeforeLaunch);

			routines.StartAndAddRoutine(OnImpact());
			
			using (TargetList targetList = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.Default))
			{
				List<Target> targets = (List<Target>)targetList;
				if (targets.IsNullOrEmpty())
				{
					// With no targets, the reveal, attack and shake routines are still awaited
					// before returning.
					yield return CoroutineHelper.WaitForRoutines(routines);
					yield break;
				}

				using (PoolableList<Node>.Pool(out List<Node> availableNodes))
				{
					// The free-tile list is filled once and shared by every hit unit; a tile taken
					// by one is out of the list for the next.
					attack.Graph.FillAllNodesAvailable(availableNodes);
					foreach (Target target in targets)
					{
						if (target.TryGetCharacterTarget(out CharacterInstance unit))
						{
							Node availableNode = GetAvailableNode(availableNodes, unit);
							// Removing the tile keeps two units from being sent to the same one.
							availableNodes.Remove(availableNode);
							routines.StartAndAddRoutine(LaunchUnit(unit, availableNode));
						}
					}
				}
			}
			
			yield return CoroutineHelper.WaitForRoutines(routines);
		}

		private Node GetAvailableNode(List<Node> availableNodes, CharacterInstance unit)
		{
			using (PoolableList<Node>.Pool(out List<Node> closestNodes))
			{
				// Starting at int.MaxValue lets the first node always be taken.
				int distance = int.MaxValue;
				Node unitNode = unit.CurrentNode;
				
				foreach (Node node in availableNodes)
				{
					int nodeDistance = node.Distance(unitNode);
					// Nodes at the same distance add to the candidates, and a closer one resets
					// them. Example: distances 3, 2, 2, 4 leave the two nodes at distance 2, and
					// one of them is picked at random.
					if (distance >= nodeDistance)
					{
						if (distance == nodeDistance)
						{
							closestNodes.Add(node);
						}
						else
						{
							distance = nodeDistance;
							closestNodes.Clear();
							closestNodes.Add(node);
						}
					}
				}

				return closestNodes.PopRandom();
			}
		}

		private IEnumerator OnImpact()
		{
			return CamShake.Shake(_cameraShakeIntensity, _cameraShakeDuration);
		}
		
		private IEnumerator LaunchUnit(CharacterInstance unit, Node target)
		{
			Vector3 initialPosition = unit.transform.position;
			unit.SetNode(target);
			// The saved position is written back after SetNode, so the unit starts its lerp from
			// where it stood.
			unit.transform.position = initialPosition;
			
			// This is a second wait of the same delay, so a unit starts moving twice the launch
			// delay after the attack begins.
			yield return new RentetorWaitForSeconds(_delayBeforeLaunch);
			yield return unit.transform.LerpPosition(_durationLaunch, target.ElevatedPosition);
		}
	}
}
