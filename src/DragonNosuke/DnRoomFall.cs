/*
 * Drives a boss move in which the floor of the current tactic-map room breaks and the entities on
 * it drop into a freshly spawned room. Prepare runs first: it spawns the next room at _offset,
 * hides that room's reveal tilemaps, announces delayed hits on nodes with nowhere to land, and
 * puts enemies added by the spawn into a reserve status. Perform then pairs entities with
 * same-column nodes in the new room, cracks the old room, kills on the given nodes, lerps entities
 * down and removes the old room. Every step reads Context, and the first and last revealed rooms
 * stand for the old and new room. Tilemaps are grouped into show, hide and dragon-zone sets purely
 * by name substrings.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Ds;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.JsonCreator;
using Rentetor.Tools.ResourceHandling;
using Rentetor.Tools.Tilemaps;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
	public class DnRoomFall : RentetorScriptableObject
	{
		/// <summary>
		/// Offset handed to ComputeDisjointedRoom when the next room is spawned.
		/// </summary>
		[SerializeField] private Vector3 _offset;
		/// <summary>
		/// Candidate layouts for the next room; when there is more than one, the layout whose Id
		/// matches the last revealed room is excluded.
		/// </summary>
		[SerializeField] private List<RoomHandle> _rooms;
		[SerializeField] private WeaponSheet _weapon;
		/// <summary>
		/// Status given in Prepare to enemies that appeared during the spawn, and removed again by
		/// ClearReserve.
		/// </summary>
		[SerializeField] private Status _reserve;

		[Header("Timing")]
		[SerializeField] private float _dropDuration = 0.5f;
		/// <summary>
		/// Frames of delay per world unit of distance between a cell and the origin when cracks
		/// spread; see SetPositionsColor.
		/// </summary>
		[SerializeField] private float _crackDistanceFactor = 2;

		[Header("Tilemaps")]
		[SerializeField] private string _dragonZone = "DN Zone";
		[SerializeField] private string _showOnBreak = "hidden";
		[SerializeField] private string _hideOnBreak = "break";
		/// <summary>
		/// Frames waited in Perform after drop targets are chosen and before the crack starts.
		/// </summary>
		[SerializeField] private int _framesBeforeCrack = 10;
		[SerializeField] private float _lerpDuration = 1f;
		[SerializeField] private float _dragonZoneLerpDuration = 0.1f;
		/// <summary>
		/// Frames between revealing the next room and the kills and drop.
		/// </summary>
		[SerializeField] private int _framesBeforeDrop = 3;

		[Header("Audio")]
		[SerializeField] private AudioEvent _onBreakGround;

		/// <summary>
		/// Must be assigned before any method here runs, since every method reads the graph,
		/// parties and flow from it.
		/// </summary>
		internal DnContext Context { get; set; }
		internal WeaponSheet Weapon => _weapon;

		/// <summary>
		/// The enemy list is copied before the spawn so the difference afterwards gives exactly the
		/// enemies the spawn added. The new room is taken as the last revealed room, so this relies
		/// on the spawn appending it there.
		/// </summary>
		public IEnumerator Prepare()
		{
			List<CharacterInstance> reservedBleus;
			using var _1 = Context.enemyParty.Instances.Pool(out reservedBleus);
			List<CharacterInstance> bleusToSkip;
			using var _2 = PoolableList<CharacterInstance>.Pool(out bleusToSkip);

			yield return SpawnNextRoom();

			TacticMapRoom nextRoom = Context.Graph.RevealedRoomsContext.RevealedRooms.Last();
			Hide(nextRoom);
			yield return SetupDelayedHit(nextRoom);

			// Current enemies minus the snapshot: with 3 enemies before and 5 after, the 2 new
			// ones remain and get _reserve.
			bleusToSkip.AddRange(Context.enemyParty.Instances);
			bleusToSkip.RemoveRange(reservedBleus);

			foreach (CharacterInstance bleu in bleusToSkip)
				bleu.AddStatus(_reserve, true);
		}

		/// <summary>
		/// The crack coroutine starts alongside the reveal, kills and drop, and is only awaited
		/// afterwards, so the old room is removed once both the drop and the crack have finished.
		/// </summary>
		public IEnumerator Perform(List<Node> dhs)
		{
			TacticMapRoom nextRoom = Context.Graph.RevealedRoomsContext.RevealedRooms.Last();
			TacticMapRoom firstRoom = Context.Graph.RevealedRoomsContext.RevealedRooms.First();
			Context.Graph.ExtendGraph.ClearAndDeactivateNodes();

			using (PoolableDictionary<IEntity, Node>.Pool(out Dictionary<IEntity, Node> targets))
			using (PoolableList<IEntity>.Pool(out List<IEntity> entities))
			using (PoolableList<Node>.Pool(out List<Node> newRoom))
			using (Context.FollowBossOffset())
			{
				Context.flow.Camera.ExpandBounds();

				Context.Graph.FillEntitiesInRoom(firstRoom, entities);
				// The boss is added without duplicates, so it is paired once even when it already
				// stands among the room's entities.
				if (Context.Graph.TryGetBoss(out BossInstance boss))
					entities.AddNotNullNoDuplicate(boss);

				nextRoom.FillNodesInRoom(newRoom);

				SetupDropTargets(newRoom, entities, targets);

				yield return Tick.WaitForFrames(_framesBeforeCrack);

				WaitForRentetorCoroutine crack = CoroutineHelper.StartCoroutine(Crack(firstRoom));

				nextRoom.Show();
				Context.audioPlayer.SafePlay(_onBreakGround);

				yield return Tick.WaitForFrames(_framesBeforeDrop);

				// Kills on the pivot nodes happen before any entity lerps down.
				PerformDhs(dhs);

				yield return DropTargets(targets);

				yield return crack;

				// Saved positions still point at old-room nodes, so they are remapped before the
				// old room is removed.
				ResetValidPositions(newRoom);
				Context.flow.RemoveRoom(firstRoom);
				Context.flow.Camera.ResetBounds();

				yield return BossAttackHelper.ReplaceBodies(Context);
			}
		}

		public void ClearReserve()
		{
			Context.RemoveEnemyStatus(_reserve);
		}

		public void Hide(TacticMapRoom room)
		{
			using var _1 = room.PoolComponentsInChildren(true, out List<RoomTilemap> roomTilemaps);
			{
				foreach (RoomTilemap roomTilemap in roomTilemaps)
					if (roomTilemap.name.Contains(_showOnBreak))
						roomTilemap.SafeSetGameobjectActive(false);
			}
		}

		private IEnumerator SpawnNextRoom()
		{
			RoomHandle room = GetNextRoom();

			yield return Context.tacticMapFactory.ComputeDisjointedRoom(Context.Graph, room, _offset, false);
		}

		/// <summary>
		/// With a single layout it is reused; otherwise one is picked at random among those whose
		/// Id differs from the last revealed room, e.g. layouts A, B, C after room B yields A or C.
		/// </summary>
		private RoomHandle GetNextRoom()
		{
			RoomHandle room;
			if (_rooms.Count == 1)
				room = _rooms[0];
			else
			{
				TacticMapRoom previous = Context.Graph.RevealedRoomsContext.RevealedRooms.Last();
				string id = previous.Id;
				room = _rooms.RandomExcluding(h => h.Id == id);
			}

			return room;
		}

		/// <summary>
		/// Announces one single-node delayed hit, facing North and dealt by the weapon's dummy, on
		/// each node outside the new room that IsDhTarget flags or that is among the enemies'
		/// nodes.
		/// </summary>
		private IEnumerator SetupDelayedHit(TacticMapRoom room)
		{
			using var _1 = PoolableList<Node>.Pool(out List<Node> roomNodes);
			using var _2 = PoolableList<Node>.Pool(out List<Node> newRoom);
			using var _3 = PoolableList<Node>.Pool(out List<Node> toKill);
			using var _4 = PoolableList<DelayedHit>.Pool(out List<DelayedHit> dhs);
			using var _5 = Context.enemyParty.Instances.Pool(out List<CharacterInstance> bleus);
			List<Node> validPositions = null;
			using var _6 = bleus.PoolNodes(ref validPositions);
			{
				Context.Graph.FillAllNodes(roomNodes);
				room.FillNodesInRoom(newRoom);

				// Leaves only nodes that are not part of the new room.
				roomNodes.RemoveRange(newRoom);

				foreach (Node node in roomNodes)
					if (IsDhTarget(node, newRoom) || validPositions.Contains(node))
						toKill.Add(node);

				using (PoolableList<Node>.Pool(out List<Node> hit))
				{
					foreach (Node target in toKill)
					{
						hit.Clear();
						hit.Add(target);

						DelayedHit delayedHit = DelayedHit.Pool(Context.GetDummy(_weapon), target, target, EDirection.North, hit, _weapon);
						dhs.Add(delayedHit);
					}
				}

				yield return Context.aiController.AnnounceDelayedHits(Context.Graph, dhs);
			}
		}

		/// <summary>
		/// Nodes at elevation 0 or below are never targeted. A raised node is targeted when the new
		/// room has no node at its 2D position, or that node is occupied or at elevation 0; e.g.
		/// elevation 2 over a free elevation-1 node is spared.
		/// </summary>
		bool IsDhTarget(Node node, List<Node> newRoom)
		{
			if (node.Elevation() <= 0)
				return false;

			bool hasTargetInRoom = TryGetTargetInRoom(node, newRoom, out Node target);
			if (!hasTargetInRoom || IsInvalidNewRoomTarget(target))
				return true;

			return false;
		}

		bool IsInvalidNewRoomTarget(Node node)
		{
			return !Context.Graph.IsNodeFree(node) || node.Elevation() == 0;
		}

		/// <summary>
		/// A selectable player-party member on a pivot is killed at once; any other pivot goes
		/// through the graph's kill on that node. The weapon's delayed hits are cleared only after
		/// all pivots are handled.
		/// </summary>
		private void PerformDhs(List<Node> pivots)
		{
			CharacterInstance player = null;
			using var _ = Context.PoolDelayedHits(_weapon, out List<DelayedHit> delayedHits);
			{
				foreach (Node pivot in pivots)
					if (Context.playerParty.ContainsNode(pivot, ref player) && Context.playerParty.IsSelectable(player))
						player.KillImmediate(false);
					else
						Context.Graph.TryKillEntityOnNode(pivot);
			}

			Context.ClearDelayedHits(_weapon, true);
		}

		/// <summary>
		/// Entities with no same-2D node in the new room are logged and left out of targets, so
		/// DropTargets never moves them.
		/// </summary>
		private void SetupDropTargets(List<Node> newRoom, List<IEntity> entities, Dictionary<IEntity, Node> targets)
		{
			foreach (IEntity entity in entities)
				if (TryGetTargetInRoom(entity.CurrentNode, newRoom, out Node target))
					targets[entity] = target;
				else
				{
					Debug.LogError($"No target for {entity}!", this);
					TryGetTargetInRoom(entity.CurrentNode, newRoom, out target);
				}
		}

		/// <summary>
		/// Linear scan returning the first new-room node whose 2D coordinates equal node's base
		/// coordinates; elevation plays no part in the match, and null with false comes back when
		/// nothing matches.
		/// </summary>
		private bool TryGetTargetInRoom(Node node, List<Node> newRoom, out Node target)
		{
			foreach (Node tgt in newRoom)
				if (tgt.Check2DCoordinates(node.BaseCoordinates))
				{
					target = tgt;
					return true;
				}

			target = null;
			return false;
		}

		/// <summary>
		/// All lerps start together and the method ends when the last finishes, so the whole drop
		/// takes about _dropDuration.
		/// </summary>
		private IEnumerator DropTargets(Dictionary<IEntity, Node> targets)
		{
			using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
			{
				foreach (var kvp in targets)
					CoroutineHelper.StartAndAddRoutine(kvp.Key.LerpTo(kvp.Value, _dropDuration), routines);

				yield return CoroutineHelper.WaitForRoutines(routines);
			}
		}

		/// <summary>
		/// Each saved valid position moves to the new-room node sharing its 2D coordinates; misses
		/// are logged and keep the old node. If Context has no current node afterwards, it is
		/// placed on the valid position nearest its transform and its nodes are rebuilt.
		/// </summary>
		private void ResetValidPositions(List<Node> newRoom)
		{
			for (int i = 0; i < Context.saveableData.validPositions.Length; i++)
				if (Context.GetValidPosition(i) is Node node)
				{
					bool found = TryGetTargetInRoom(node, newRoom, out Node target);
					if (found)
						Context.saveableData.validPositions[i] = new NullableNode(target);
					else
						Debug.LogError($"Couldn't find a valid position in next room for {node}!", this);
				}

			if (Context.CurrentNode == null)
			{
				Vector3 pos = Context.instance.transform.position;
				using (Context.PoolValidPositions(out List<Node> ordered))
				{
					// Ascending distance from the transform, so index 0 is the nearest valid
					// position.
					ordered.Sort((a, b) => Vector3.Distance(a.ElevatedPosition, pos).CompareTo(Vector3.Distance(b.ElevatedPosition, pos)));

					Node toSet = ordered.SafeGet(0);
					Context.instance.SetNode(toSet);
					Context.instance.SetupNodes(Context.Graph);

					Debug.LogError($"DN's node after RoomFall was null! {toSet} was the closest", this);
				}
			}
		}

		/// <summary>
		/// Reveals the plain show group with per-cell crack spreading (anims false) and fades out
		/// the plain hide group; dragon-zone tilemaps are left untouched.
		/// </summary>
		public IEnumerator OnBreak(TacticMapRoom room)
		{
			using var _1 = room.PoolComponentsInChildren(true, out List<Tilemap> tilemaps);
			using var _2 = PoolableList<Tilemap>.Pool(out List<Tilemap> show);
			using var _3 = PoolableList<Tilemap>.Pool(out List<Tilemap> hide);
			using var _4 = PoolableList<Tilemap>.Pool(out List<Tilemap> showDN);
			using var _5 = PoolableList<Tilemap>.Pool(out List<Tilemap> hideDN);
			{
				Fill(tilemaps, show, hide, showDN, hideDN);

				yield return Show(tilemaps, show, hide, _lerpDuration, false);
			}
		}

		/// <summary>
		/// Works only on the dragon-zone groups: fades the shown maps in whole and the hidden ones
		/// out, then fades every other tilemap of the room and plays the shown maps' animation
		/// once.
		/// </summary>
		public IEnumerator Crack(TacticMapRoom room)
		{
			using var _1 = room.PoolComponentsInChildren(true, out List<Tilemap> tilemaps);
			using var _2 = PoolableList<Tilemap>.Pool(out List<Tilemap> show);
			using var _3 = PoolableList<Tilemap>.Pool(out List<Tilemap> hide);
			using var _4 = PoolableList<Tilemap>.Pool(out List<Tilemap> showDN);
			using var _5 = PoolableList<Tilemap>.Pool(out List<Tilemap> hideDN);
			{
				Fill(tilemaps, show, hide, showDN, hideDN);

				yield return Show(tilemaps, showDN, hideDN, _dragonZoneLerpDuration, true);
			}
		}

		/// <summary>
		/// Show-on-break is tested first, so a name containing both substrings counts as shown;
		/// tilemaps matching neither are ignored.
		/// </summary>
		private void Fill(List<Tilemap> tilemaps, List<Tilemap> show, List<Tilemap> hide, List<Tilemap> showDN, List<Tilemap> hideDN)
		{
			foreach (var tilemap in tilemaps)
			{
				string name = tilemap.name;

				List<Tilemap> target = null;
				// Show-on-break and hide-on-break maps go to the dragon-zone list or the plain list
				// by name.
				if (name.Contains(_showOnBreak))
					target = name.Contains(_dragonZone) ? showDN : show;
				else if (name.Contains(_hideOnBreak))
					target = name.Contains(_dragonZone) ? hideDN : hide;

				if (target != null)
					target.Add(tilemap);
			}
		}

		/// <summary>
		/// With anims false it only waits for the show and hide fades. With anims true it then
		/// fades out every tilemap not in show, plays the shown maps' animation once and waits for
		/// that second batch; allTilemaps is changed in place.
		/// </summary>
		private IEnumerator Show(List<Tilemap> allTilemaps, List<Tilemap> show, List<Tilemap> hide, float lerpDuration, bool anims)
		{
			using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
			{
				Show(show, routines, lerpDuration, anims);
				Hide(hide, routines, lerpDuration);

				// Make sure to wait foreach routine started before waiting for those coroutines below
				yield return CoroutineHelper.WaitForRoutines(routines);

				if (anims)
				{
					allTilemaps.RemoveRange(show);
					Hide(allTilemaps, routines, lerpDuration);

					yield return show.PlayOnceRoutine();

					yield return CoroutineHelper.WaitForRoutines(routines);
				}
			}
		}

		/// <summary>
		/// Each map starts transparent, active and paused on frame 0, so nothing appears before its
		/// fade; with anims the whole map lerps to white, otherwise ShowCracks fades it in cell by
		/// cell.
		/// </summary>
		private void Show(List<Tilemap> show, List<WaitForRentetorCoroutine> routines, float lerpDuration, bool anims)
		{
			foreach (var tilemap in show)
			{
				tilemap.color = Color.white.SetAlpha(0);
				tilemap.SafeSetGameobjectActive(true);

				tilemap.SetAnimationFlags(TileAnimationFlags.PauseAnimations);
				tilemap.SetAnimationFrame(0);
				tilemap.SetAnimationFlags(TileAnimationFlags.PauseAnimations);

				if (anims)
					CoroutineHelper.StartAndAddRoutine(tilemap.Lerp(Color.white, lerpDuration), routines);
				else
					CoroutineHelper.StartAndAddRoutine(ShowCracks(tilemap, lerpDuration), routines);
			}
		}

		/// <summary>
		/// Cells are made transparent and scheduled before the tilemap color returns to white, so
		/// the map becomes visible only cell by cell as each delayed lerp runs. The spread starts
		/// from the elevated position of Context.CurrentNode.
		/// </summary>
		private IEnumerator ShowCracks(Tilemap tilemap, float lerpDuration)
		{
			using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
			{
				// Wait for the name to be taken into account
				yield return null;

				tilemap.EnumeratePositions();
				Vector3 cameraPosition = Context.CurrentNode.ElevatedPosition;

				SetPositionsColor(cameraPosition, tilemap, lerpDuration, routines);

				yield return null;

				tilemap.color = Color.white;

				yield return CoroutineHelper.WaitForRoutines(routines);
			}
		}

		private void SetPositionsColor(Vector3 origin, Tilemap tilemap, float lerpDuration, List<WaitForRentetorCoroutine> routines)
		{
			using var _1 = tilemap.EnumeratePositions().Pool(out List<Vector3Int> positions);
			foreach (var position in positions)
			{
				// The delay in frames grows with distance: 3.2 units with a factor of 2 gives
				// ceil(6.4) = 7 frames, so cracks ripple outward from origin.
				int delay = Mathf.CeilToInt(Vector3.Distance(tilemap.CellToWorld(position), origin) * _crackDistanceFactor);

				tilemap.SetColor(position, Color.white.SetAlpha(0));
				CoroutineHelper.StartAndAddRoutine(Tick.WaitForFrames(delay).Append(tilemap.Lerp(position, Color.white, lerpDuration)), routines);
			}
		}

		/// <summary>
		/// Fades each map to transparent over lerpDuration while leaving it active.
		/// </summary>
		private void Hide(List<Tilemap> hide, List<WaitForRentetorCoroutine> routines, float lerpDuration)
		{
			foreach (var tilemap in hide)
				CoroutineHelper.StartAndAddRoutine(tilemap.Lerp(Color.white.SetAlpha(0), lerpDuration), routines);
		}

		/// <summary>
		/// Applies OnBreak to the first revealed room, the one being left.
		/// </summary>
		public IEnumerator BreakGround()
		{
			TacticMapRoom firstRoom = Context.Graph.RevealedRoomsContext.RevealedRooms.First();

			return OnBreak(firstRoom);
		}

		public IEnumerator CrackGround()
		{
			TacticMapRoom firstRoom = Context.Graph.RevealedRoomsContext.RevealedRooms.First();

			return Crack(firstRoom);
		}

		/// <summary>
		/// Restores the first revealed room to its unbroken look: show maps off, hide maps opaque
		/// and active, then RoomTilemaps named for show-on-break deactivated. The dragon-zone
		/// groups are not touched.
		/// </summary>
		public void Clear()
		{
			TacticMapRoom firstRoom = Context.Graph.RevealedRoomsContext.RevealedRooms.First();

			using (firstRoom.PoolComponentsInChildren(true, out List<Tilemap> tilemaps))
			using (PoolableList<Tilemap>.Pool(out List<Tilemap> show))
			using (PoolableList<Tilemap>.Pool(out List<Tilemap> hide))
			using (PoolableList<Tilemap>.Pool(out List<Tilemap> showDN))
			using (PoolableList<Tilemap>.Pool(out List<Tilemap> hideDN))
			{
				Fill(tilemaps, show, hide, showDN, hideDN);

				foreach (var tilemap in show)
					tilemap.SafeSetGameobjectActive(false);

				foreach (var tilemap in hide)
				{
					tilemap.color = Color.white;
					tilemap.SafeSetGameobjectActive(true);
				}
			}

			Hide(firstRoom);
		}

		/// <summary>
		/// Runs the whole fall in one go: prepares, takes the merged area of the pending delayed
		/// hits as the kill set, moves player members off kill nodes, breaks the ground, then
		/// performs with that kill set.
		/// </summary>
		public IEnumerator CompleteTransition()
		{
			Context.ClearDelayedHits();

			yield return Prepare();

			List<Node> toKill = null;
			using (Context.delayedHits.PoolMergedAoe(ref toKill))
			using (Context.Rooms[0].PoolNodes(out List<Node> roomNodes))
			using (PoolableList<Node>.Pool(out List<Node> newRoom))
			{
				roomNodes.RemoveRange<Node>(toKill);
				newRoom.AddRange(roomNodes);
				// Candidate nodes are the free nodes of Context.Rooms[0] outside the kill set.
				newRoom.RemoveAll(IsNodeOccupied);

				foreach (CharacterInstance cInstance in Context.playerParty.Instances)
					if (!roomNodes.Contains(cInstance.CurrentNode))
					{
						// PopRandom removes the node it returns, so two relocated members never
						// share a node.
						Node node = newRoom.PopRandom();
						cInstance.SetNode(node);
					}

				yield return OnBreak(Context.Rooms[0]);

				yield return Perform(toKill);
			}
		}

		bool IsNodeOccupied(Node n) { return !Context.Graph.IsNodeFree(n); }
	}
}
