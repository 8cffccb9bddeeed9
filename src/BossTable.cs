/*
 * Routes each boss lifecycle step to the controller that the serialized dictionary pairs with the
 * boss's sheet. Every method looks the controller up by the boss's sheet. On a miss, each method
 * logs an error and ends, or Save returns the default value. Init, Restore, TurnStart and TurnEnd
 * give the controller the current AI controller before delegating. Prepare and Turn0 skip that
 * step and rely on whatever the controller was given earlier.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
	[CreateAssetMenu(fileName = "BossTable", menuName = "MetalSlug/Bosses/BossTable")]
	public class BossTable : AbstractBossTable
	{
		[System.Serializable]
		private class BossControllerPair : Pair<BossSheet, BaseBossController>
		{
		}

		[System.Serializable]
		private class SerializedBossControllerDictionary : SerializedDictionary<BossSheet, BaseBossController, BossControllerPair>
		{
		}

		/// <summary>
		/// Maps each boss sheet to its controller. A sheet missing here makes every lifecycle call
		/// for that boss do nothing beyond logging.
		/// </summary>
		[SerializeField] private SerializedBossControllerDictionary _entries;
		/// <summary>
		/// Enemy sheets that mark a unit as a boss for IsBoss. This list is separate from the
		/// controller map above.
		/// </summary>
		[SerializeField] private List<EnemySheet> _bossProxies;

		public override IEnumerator Init(AiController aiController, TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
		{
			if(_entries.TryGetValue(boss.Sheet, out var controller))
			{
				controller.SetAiController(aiController);
				yield return controller.Init(tacticMap, room, boss);
			}
			else
			{
				// The error names this table and the boss, and passes the table as the log
				// context.
				Debug.LogError($"{name} found no controller for {boss}!", this);
				yield break;
			}
		}

		public override IEnumerator Restore(AiController aiController, TacticMapGraph tacticMap, BossInstance boss, BossData data)
		{
			if(_entries.TryGetValue(boss.Sheet, out var controller))
			{
				controller.SetAiController(aiController);
				// The boss is restored from the saved data first, so the controller's Restore runs
				// against the restored boss.
				yield return boss.Restore(data, tacticMap);
				yield return controller.Restore(tacticMap, boss, data);
			}
			else
			{
				Debug.LogError($"{name} found no controller for {boss}!", this);
				yield break;
			}
		}

		public override IEnumerator Prepare(BossInstance boss)
		{
			if(_entries.TryGetValue(boss.Sheet, out var controller))
			{
				yield return controller.Prepare();
			}
			else
			{
				Debug.LogError($"{name} found no controller for {boss}!", this);
				yield break;
			}
		}

		public override IEnumerator Turn0(BossInstance boss)
		{
			if(_entries.TryGetValue(boss.Sheet, out var controller))
			{
				yield return controller.Turn0();
			}
			else
			{
				Debug.LogError($"{name} found no controller for {boss}!", this);
				yield break;
			}
		}

		public override IEnumerator TurnStart(AiController aiController, TacticMapGraph tacticMap, BossInstance boss)
		{
			if(_entries.TryGetValue(boss.Sheet, out var controller))
			{
				controller.SetAiController(aiController);
				yield return controller.TurnStart(tacticMap, boss);
			}
			else
			{
				Debug.LogError($"{name} found no controller for {boss}!", this);
				yield break;
			}
		}

		public override IEnumerator TurnEnd(AiController aiController, TacticMapGraph tacticMap, BossInstance boss)
		{
			if(_entries.TryGetValue(boss.Sheet, out var controller))
			{
				controller.SetAiController(aiController);
				yield return controller.TurnEnd(tacticMap, boss);
			}
			else
			{
				Debug.LogError($"{name} found no controller for {boss}!", this);
				yield break;
			}
		}

		/// <summary>
		/// Returns false for a null unit or a unit with no enemy sheet, and otherwise checks
		/// membership only in the proxy list.
		/// </summary>
		public override bool IsBoss(CharacterInstance unit) {
			if(unit.IsNotNull() && unit.EnemySheet.IsNotNull() && _bossProxies.Contains(unit.EnemySheet)) {
				return true;
			}
			return false;
		}

		public override BossData Save(TacticMapGraph tacticMap, BossInstance boss)
		{
			if(_entries.TryGetValue(boss.Sheet, out var controller))
			{
				// The third argument is passed as its default, so the controller builds the data
				// without a prior value.
				return controller.Save(tacticMap, boss, default);
			}
			else
			{
				Debug.LogError($"{name} found no controller for {boss}!", this);
				return default;
			}
		}
	}
}
