/*
 * Summons soldiers around the boss. Perform first skips entirely when enough soldiers carrying the
 * army ability already exist. Otherwise it picks free nodes in the call area, spawns a soldier on
 * each, then plays the boss's sound and animation and reveals the soldiers one by one at
 * frame-based intervals. It waits for every started animation before finishing. Spawn is a
 * single-unit variant that places one sheet at a given node and level and reveals it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
	[Serializable]
	public class AbulSpawn
	{
		internal AbulContext Context {
			get;
			set;
		}

		[SerializeField]
		private SpawnConfig	_spawn;

		[SerializeField]
		private AnimsConfig	_anims;

		public IEnumerator Prepare() {
			return CharacterFeedback.Feedback(_anims.prepareFeedback, Context.CurrentNode.ElevatedPosition, null);
		}

		public IEnumerator Perform() {
			// Strictly greater: with the default maxSoldiers of 5, five existing soldiers still
			// allow a summon.
			if (Context.enemyParty.CountUnitsWithAbility(_spawn.arabianArmy) > _spawn.maxSoldiers) {
				yield break;
			}

			using (PoolableList<CharacterInstance>.Pool(out var spawns))
			using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines)) {
				var direction = Context.CurrentDirection;

				yield return SpawnArmy(direction, spawns);

				Context.PlayCurrentPosition(_anims.sfx);
				// The boss animation runs alongside the reveals and is only awaited at the end,
				// through routines.
				CoroutineHelper.StartAndAddRoutine(Context.PlayAnim(_anims.abulAnim, null), routines);

				yield return Tick.WaitForFrames(_anims.delayBeforeSpawns);

				foreach (var s in spawns) {
					CoroutineHelper.StartAndAddRoutine(Context.tacticMapFactory.RevealEnemyWithAnim(s, _anims.invokedAnim, 0), routines);
					// Reveals are staggered by delayBetweenSpawns frames, and each one plays
					// without being awaited individually.
					yield return Tick.WaitForFrames(_anims.delayBetweenSpawns);
				}

				yield return routines.WaitForRoutines();
			}
		}

		public IEnumerator Spawn(Node node, EnemySheet sheet, int level) {
			yield return Context.tacticMapFactory.SpawnEnemy(Context.Graph, sheet, node, Context.CurrentDirection, level);

			if (Context.Graph.TryFindCharacterOnNode(node, out var character)) {
				yield return Context.tacticMapFactory.RevealEnemyWithAnim(character, _anims.invokedAnim, 0);
			}
		}

		// --- IMPLEMENTATION

		private IEnumerator SpawnArmy(EDirection direction, List<CharacterInstance> spawns) {
			using (PoolSpawnNodes(out var nodes)) {
				foreach (var node in nodes) {
					yield return Context.tacticMapFactory.SpawnEnemy(Context.Graph, _spawn.spawnSheet, node, direction, false);

					if (Context.Graph.TryFindCharacterOnNode(node, out var spawn)) {
						spawns.AddNotNullNoDuplicate(spawn);

						// When initOnSpawn is set, NewTurn is run on each fresh soldier right
						// after it spawns.
						if (_spawn.initOnSpawn) {							
							yield return spawn.NewTurn();
						}
					}
				}
			}
		}

		/// <summary>
		/// The caller owns the returned pool; the AoE node pool is disposed on return, so only the
		/// nodes copied into nodes remain.
		/// </summary>
		private PoolableList<Node> PoolSpawnNodes(out List<Node> nodes) {
			using (Context.Graph.PoolAoeNodes(_spawn.callRange, Context.CurrentNode, Context.CurrentDirection, out var aoeNodes)) {
				var poolNodes = PoolableList<Node>.Pool(out nodes);
				var rand = RandomHelper.RandomRange(_spawn.spawnsCountRange, true);

				// Only logs: the loop below then adds nothing, and an empty list is returned.
				if (aoeNodes.IsNullOrEmpty()) {
					Debug.LogError($"Abul Abbas couldn't find valid targets for Spawn!", Context.controller);
				}

				// Random nodes are popped until the drawn count is reached or the area runs out.
				// For example, with a draw of 2 and 5 area nodes of which 3 are occupied, the loop
				// may exhaust all 5 and still collect the 2 free ones.
				while (aoeNodes.Count > 0 && nodes.Count < rand) {
					var node = aoeNodes.PopRandom();

					if (_spawn.callElevationRange.IsInRange(node.Coordinates.z)
						&& Context.Graph.IsNodeFree(node)
					) {
						nodes.Add(node);
					}
				}

				return poolNodes;
			}
		}

		// --- CONFIGS

		[Serializable]
		private class SpawnConfig
		{
			public Ability	arabianArmy;
			[Header("Spawn conditions")]
			public int		maxSoldiers = 5;

			[Header("Find spawn nodes")]
			public AoEPatron callRange;

			/// <summary>
			/// Compared against each node's z coordinate, so the default zero range restricts
			/// spawns to the elevation near zero.
			/// </summary>
			public Vector2Int callElevationRange = Vector2Int.zero;

			public EnemySheet spawnSheet;

			[Header("Spawn parameters")]
			public Vector2Int spawnsCountRange = new Vector2Int(1, 2);

			public bool initOnSpawn = true;
		}

		[Serializable]
		private class AnimsConfig
		{
			public LocalizedStringHandler	prepareFeedback;
			public AudioEvent sfx;
			public string abulAnim = "invoke";
			public string invokedAnim = "invoked";

			public int delayBeforeSpawns = 10;
			public int delayBetweenSpawns = 4;
		}
	}
}
