/*
 * Chooses and applies one of two boss bonuses: marking enemy units with a preview status during
 * the prepare phase, then granting a stat buff or a transformation to the marked units during the
 * perform phase. Prepare picks a bonus at random, excluding the one stored in
 * Context.saveableData.latestBonus, so the same bonus is never picked twice in a row, and stores
 * the new pick there. Perform reads that stored id to run the matching bonus, so Prepare must run
 * first. Targets are sorted by each bonus's own priority, with ties left in random order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Serialization;

using Random = UnityEngine.Random;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
	[Serializable]
	public class AbulBuffs
	{
		// --- FIELDS

		internal AbulContext Context {
			get;
			set;
		}

		[SerializeField]
		private Ability	_arabianArmy;

		[SerializeField]
		private StatusBonus	_damage;

		[SerializeField]
		private TransformationBonus	_berserker;

		// --- INTERFACE

		public void FillChoices(List<JupiterKing.SAttackChoice> attacks) {
			// Each choice pairs a prepare routine with its perform routine, so the caller can run
			// either bonus directly without going through the random pick.
			attacks.Add(new JupiterKing.SAttackChoice("Damage", PrepareDamage, PerformDamage));
			attacks.Add(new JupiterKing.SAttackChoice("Berserker", PrepareBerserker, PerformBerserker));
		}

		public IEnumerator Prepare() {
			using (PoolableList<BonusConfig>.Pool(out List<BonusConfig> configs)) {
				configs.Add(_damage);
				configs.Add(_berserker);

				// Iterating backwards keeps indices valid while removing. Only the previous bonus
				// is filtered out, so one candidate is left for the random pick.
				for (int i = configs.Count - 1; i >= 0; i--) {
					if (configs[i].previewStatus.UniqueId == Context.saveableData.latestBonus) {
						configs.RemoveAt(i);
					}
				}

				var choice = configs.Random();
				Context.saveableData.latestBonus = choice.previewStatus.UniqueId;

				yield return Prepare(choice);
			}
		}

		public IEnumerator Perform() {
			var statusId = Context.saveableData.latestBonus;
			if (_damage.Match(statusId)) {
				return PerformDamage();
			} else
			if (_berserker.Match(statusId)) {
				return PerformBerserker();
			}

			// Null when the stored id matches neither bonus, for example before any Prepare has
			// saved one.
			return null;
		}

		// --- IMPLEMENTATION

		private IEnumerator Prepare(BonusConfig bonus) {
			if (bonus == _damage) {
				return PrepareDamage();
			} else
			if (bonus == _berserker) {
				return PrepareBerserker();
			}

			return null;
		}

		private void CleanStatuses() {
			Context.RemoveEnemyStatus(_damage.previewStatus);
			Context.RemoveEnemyStatus(_berserker.previewStatus);
		}

		private IEnumerator Prepare(List<CharacterInstance> candidates, BonusConfig bonus, Comparison<CharacterInstance> comparison) {
			using (PoolTargets(candidates, bonus, comparison, out var targets)) {
				// Both preview statuses are cleared before the new marks are added, so only the
				// current bonus's targets carry a mark when Perform collects them by status.
				CleanStatuses();
				yield return bonus.Prepare(Context, targets);
			}
		}

		/// <summary>
		/// The caller owns the returned pool and must dispose it; targets lives inside that pool
		/// and is invalid afterwards.
		/// </summary>
		private PoolableList<CharacterInstance> PoolTargets(List<CharacterInstance> candidates, BonusConfig bonus, Comparison<CharacterInstance> comparison, out List<CharacterInstance> targets) {
			var targetsPool = PoolableList<CharacterInstance>.Pool(out targets);

			// Shuffling before sorting puts candidates that compare equal in random order, so ties
			// are not always broken the same way.
			candidates.Shuffle();
			candidates.Sort((a, b) => bonus.Compare(a, b, comparison));

			int rand = RandomHelper.RandomRange(bonus.targetsCount, true);
			// Caps the drawn count at the number of candidates. For example, a draw of 3 with 2
			// candidates yields 2 targets, and no candidates yields none.
			rand = Mathf.Min(rand, candidates.Count);

			for (int i = 0; i < rand; i++) {
				targets.Add(candidates[i]);
			}

			return targetsPool;
		}

		// ----------------------------------------------
		// --- BON ATTAQUE - BUFF DEGATS

		private IEnumerator PrepareDamage() {
			using (Context.enemyParty.PoolUnitsWithAbility(_arabianArmy, out var candidates)) {
				yield return Prepare(candidates, _damage, null);
			}
		}

		private IEnumerator PerformDamage() {
			return _damage.Perform(Context);
		}

		// --- BERSERKER

		private IEnumerator PrepareBerserker() {
			using (Context.enemyParty.PoolUnitsAliveWithSheet(_berserker.target, out var candidates)) {
				yield return Prepare(candidates, _berserker, null);
			}
		}

		private IEnumerator PerformBerserker() {
			return _berserker.Perform(Context);
		}
		// ------------------

		private abstract class BonusConfig
		{
			public Status previewStatus;
			public Vector2Int targetsCount = new Vector2Int(2, 3);

			public string previewFeedback;
			public LocalizedStringHandler locPreviewFeedback;

			public BossMargaretReaction prepareReaction;

			public abstract IEnumerator Perform(AbulContext context, CharacterInstance target);

			public abstract int Compare(CharacterInstance a, CharacterInstance b);

			public bool Match(string id) {
				// False whenever previewStatus is unset, whatever the id.
				return previewStatus.IsNotNull() && previewStatus.UniqueId == id;
			}

			public IEnumerator Prepare(CharacterInstance target) {
				target.AddStatus(previewStatus, true);

				yield return CharacterFeedback.Feedback(locPreviewFeedback, target, null);
			}

			public IEnumerator Prepare(AbulContext context, List<CharacterInstance> targets) {
				yield return context.flow.FocusMultipleTargets(targets, false);

				foreach (var target in targets) {
					yield return Prepare(target);
				}

				// The reaction is anchored to the first marked target.
				yield return context.MargaretReaction(prepareReaction, targets.SafeGet(0));
			}

			public IEnumerator Perform(AbulContext context) {
				using (context.enemyParty.PoolUnitsWithStatus(previewStatus, out var targets)) {
					// The marked units are already collected in targets, so removing the preview
					// status here does not lose them.
					context.RemoveEnemyStatus(previewStatus);

					yield return context.flow.FocusMultipleTargets(targets, false);

					foreach (var target in targets) {
						yield return Perform(context, target);
					}
				}
			}

			/// <summary>
			/// The bonus's own ordering comes first; additionalComparison only breaks ties and is
			/// ignored when null.
			/// </summary>
			public int Compare(CharacterInstance a, CharacterInstance b, Comparison<CharacterInstance> additionalComparison) {
				var compare = Compare(a, b);
				if (compare == 0 && additionalComparison != null) {
					return additionalComparison(a, b);
				}

				return compare;
			}
		}

		[Serializable]
		private class StatusBonus : BonusConfig
		{
			public Status bonusStatus;

			public string applyFeedback;
			public LocalizedStringHandler locApplyFeedback;

			public Modifiers modifiers;

			public override IEnumerator Perform(AbulContext context, CharacterInstance target) {
				target.AddStatus(bonusStatus, true);
				target.AddModifiers(modifiers, true);

				yield return CharacterFeedback.Feedback(locApplyFeedback, target, null);
			}

			public override int Compare(CharacterInstance a, CharacterInstance b) {
				a.TryGetStatusStack(bonusStatus, out int sa);
				b.TryGetStatusStack(bonusStatus, out int sb);

				// Ascending by stacks of bonusStatus, so units carrying the fewest stacks are
				// chosen first.
				return sa.CompareTo(sb);
			}
		}

		[Serializable]
		private class TransformationBonus : BonusConfig
		{
			/// <summary>
			/// A unit that will be killed and transformed
			/// </summary>
			public EnemySheet target;
			public EnemySheet transformation;

			public Characteristic health;

			public override IEnumerator Perform(AbulContext context, CharacterInstance target) {
				using (target.PoolStatuses(out var statuses))
				using (target.PoolModifiers(out var modifiers)) {
					// Node and level are read before the kill, because the replacement is spawned
					// on the same node at the same level.
					var node = target.CurrentNode;
					var level = target.EnemyLevel;
					target.KillImmediate(true);

					yield return context.controller.Spawn.Spawn(node, transformation, level);

					// Statuses and modifiers copied before the kill are moved to the new unit. If
					// no character is found on the node, they are dropped.
					if (context.Graph.TryFindCharacterOnNode(node, out var newTarget)) {
						newTarget.AddStatuses(statuses, true);
						newTarget.AddModifiers(modifiers, true);
					}
				}
			}

			public override int Compare(CharacterInstance a, CharacterInstance b) {
				var lostHpA = a.LostHP(health);
				var lostHpB = b.LostHP(health);

				// Operands are swapped to sort in descending order. If a lost 5 and b lost 2,
				// 2.CompareTo(5) is negative, so a comes first: the most wounded units transform
				// first.
				return lostHpB.CompareTo(lostHpA);
			}
		}
	}
}
