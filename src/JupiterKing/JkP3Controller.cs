/*
 * Runs the third phase of the Jupiter King boss: a one-time setup, attack picking at each turn
 * end, an intro cutscene and a death cutscene. The death cutscene raises a laboratory room, lifts
 * and drops the map rooms, plays lava effects, then runs three dialog sequences. Each step is a
 * coroutine, and steps that must overlap are started with CoroutineHelper.StartCoroutine and
 * awaited later. The private Play* helpers stop the previous DebugRoutine before starting a new
 * one. The loaded Laboratory room and the cached ExtraControls persist across calls.
 */
namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
	using System.Collections.Generic;
	using Helpers.Coroutines;
	using Rentetor.Extensions;
	using Rentetor.Tools;
	using Rentetor.Tools.Audio;
	using Rentetor.Tools.Extensions;
	using Rentetor.Tools.GUI;
	using MetalSlug.Characters;
	using MetalSlug.Fx;
	using MetalSlug.LevelBuilding;
	using MetalSlug.Pathfinding;
	using MetalSlug.TacticMap;
	using MetalSlug.TacticMap.Cameras;
	using MetalSlug.TacticMap.Props;
	using System.Collections;
	using UnityEngine;

	[System.Serializable]
	internal class JkP3Controller : JkPhaseController<JkP3Move, JkP3Attack>
	{
		[SerializeField] private IntroSequence _introSequence;

		[SerializeField] private DeathSequence _deathSequence;

		/// <summary>
		/// The Context.p3Initialized flag makes later calls return at once. The move setup must
		/// finish before an attack is picked and the boss is placed, and the controller is
		/// registered on jkP3 last.
		/// </summary>
		public override IEnumerator Init()
		{
			if(Context.p3Initialized)
				yield break;

			Context.p3Initialized = true;

			yield return _move.Init();
			_attack.Pick();
			_move.MoveInstant();

			_move.Context.jkP3.Controller = this;
		}

		/// <summary>
		/// Built only while the cached label is null or empty; after that the same instance, with
		/// its three pod buttons bound to attack coroutines, is returned.
		/// </summary>
		public override SExtraControls GetExtraControls()
		{
			if(ExtraControls.label.IsNullOrEmpty())
			{
				ExtraControls = new SExtraControls()
				{
					label = "Pods",
					buttons = new Dictionary<string, System.Func<IEnumerator>>(),
				};

				ExtraControls.buttons.Add("Spawn", _attack.TrySpawnPod);
				ExtraControls.buttons.Add("Prepare", _attack.PodsPrepare);
				ExtraControls.buttons.Add("Perform", _attack.PodsAttack);
			}

			return ExtraControls;
		}

		/// <summary>
		/// The next attack is picked before the base turn end runs.
		/// </summary>
		public override IEnumerator TurnEnd()
		{
			_attack.Pick();
			yield return base.TurnEnd();
		}

		/// <summary>
		/// Passes a null player, so WaitAndResumeAudio resumes nothing.
		/// </summary>
		private void PlayIntro()
		{
			CoroutineHelper.SafeStopIfRunning(DebugRoutine);
			DebugRoutine = CoroutineHelper.StartCoroutine(Intro(null));
		}
		
		/// <summary>
		/// Camera bounds are expanded and the boss hidden in IntroPrepareCamera, and the bounds are
		/// reset only after the whole reveal has finished.
		/// </summary>
		public IEnumerator Intro(IAudioEventPlayer sfx)
		{
			yield return IntroPrepareCamera();

			Context.audioPlayer.Play(_introSequence.ambiance);

			yield return BlackScreen.Fade();
			BlackScreen.SetColor(Color.black);

			yield return ShowGameplay(sfx);

			Context.flow.Camera.ResetBounds();
		}

		#region Prepare

		private IEnumerator IntroPrepareCamera()
		{
			Context.flow.Camera.ExpandBounds();
			Context.jkP3.Hide();
			yield return Context.flow.Camera.FocusCenter(offset: _introSequence.initialCameraOffset);
		}

		#endregion

		#region Gameplay
		/// <summary>
		/// The boss's position is saved, the boss jumps to P3 for the reveal, then walks back to
		/// the saved position.
		/// </summary>
		private IEnumerator ShowGameplay(IAudioEventPlayer sfx)
		{
			yield return new RentetorWaitForSeconds(_introSequence.delayBeforeCameraLerp);

			// The lerp duration override is scoped by the using block and covers only this focus.
			using(Context.flow.Camera.OverrideLerpDuration(_introSequence.cameraLerpDuration))
				yield return Context.flow.Camera.FocusCenter(offset: _introSequence.targetCameraOffset);
			
			var current = _move.Position;
			_move.GoInstant(EJkP3Position.P3);
			yield return RevealJK(sfx);
			yield return _move.GoTo(current);
			
		}

		private WaitForRentetorCoroutine DebugRoutine { get; set; }

		/// <summary>
		/// The boss is pushed by jkOffset and frozen, then lerped back to its original spot while
		/// shown. With the default jkOffset (0, -5), it starts 5 units lower, waits 0.5 s, and
		/// rises over 1 s. The view resumes animating 0.5 s after the lerp starts.
		/// </summary>
		private IEnumerator RevealJK(IAudioEventPlayer sfx)
		{
			Context.audioPlayer.Stop(_introSequence.ambiance);
			Context.audioPlayer.PlayMusic(_introSequence.music);

			CoroutineHelper.StartCoroutine(Context.PlayAnim("intro"));

			var view = Context.jkP3.JkView;
			view.Freeze();

			// Captured before the offset is applied, so the lerp returns the boss to where it
			// stood.
			var target = Context.jkP3.transform.position;
			Context.jkP3.transform.position += _introSequence.jkOffset.ToVector3();

			CoroutineHelper.StartCoroutine(WaitAndResumeAudio(sfx));

			yield return new RentetorWaitForSeconds(_introSequence.delayBeforeLerp);
			var lerp = CoroutineHelper.StartCoroutine(Context.jkP3.transform.LerpPosition(_introSequence.jkLerpDuration, target));

			view.Show();

			yield return new RentetorWaitForSeconds(_introSequence.delayBeforeAnim);

			view.Resume();

			yield return Context.PlayAnim("intro");
			yield return lerp;

			yield return new RentetorWaitForSeconds(_introSequence.delayBeforeGoBack);
		}

		/// <summary>
		/// Runs alongside the reveal, so the delay counts from the start of RevealJK.
		/// </summary>
		private IEnumerator WaitAndResumeAudio(IAudioEventPlayer sfx)
		{
			yield return new RentetorWaitForSeconds(_introSequence.delayBeforeResumeAudio);
			sfx?.Resume();
		}

		#endregion

		/// <summary>
		/// Instantiated by PrepareLaboratory on the first fall and reused after that.
		/// </summary>
		private Room Laboratory { get; set; }

		private void PlayDeath()
		{
			CoroutineHelper.SafeStopIfRunning(DebugRoutine);
			// ResetDeath is appended so the boss returns to its idle loop after the cutscene.
			DebugRoutine = CoroutineHelper.StartCoroutine(Death().Append(ResetDeath()));
		}

		private void PlayFallInLava()
		{
			CoroutineHelper.SafeStopIfRunning(DebugRoutine);
			DebugRoutine = CoroutineHelper.StartCoroutine(FallInLava().Append(ResetDeath()));
		}

		/// <summary>
		/// Replays only the dialog part: the boss loops deathLoop during the dialogs and goes back
		/// to idle afterwards.
		/// </summary>
		private void PlayDeathDialogs()
		{
			CoroutineHelper.SafeStopIfRunning(DebugRoutine);
			PrepareDeathSequence(_deathSequence.dialogSheet);
			_move.Context.LoopAnim("deathLoop");
			DebugRoutine = CoroutineHelper.StartCoroutine(Dialogs().Append(()=>
			{
				_move.Context.LoopAnim("idle");
			}));
		}

		private void PlayZoomIn()
		{
			CoroutineHelper.SafeStopIfRunning(DebugRoutine);
			DebugRoutine = CoroutineHelper.StartCoroutine(ZoomIn());
		}

		private void PlayZoomOut()
		{
			CoroutineHelper.SafeStopIfRunning(DebugRoutine);
			DebugRoutine = CoroutineHelper.StartCoroutine(ZoomOut());
		}

		#region Death
		/// <summary>
		/// The death audio, dummy speaker and status clearing come first; the fall and intro-music
		/// handling follow, then the dialogs and the closing animation.
		/// </summary>
		internal IEnumerator Death()
		{
			Context.PlayCurrentPosition(_deathSequence.audio);
			PrepareDeathSequence(_deathSequence.dialogSheet);

			yield return DeathStart();

			Context.audioPlayer.PlayMusic(_introSequence.music, false);
			Context.audioPlayer.Stop(_introSequence.music);

			yield return Dialogs();

			yield return DeathEnd();
		}

		public void PrepareDeathSequence(CharacterSheet dialogSheet)
		{
			_move.Context.flow.Camera.ExpandBounds();

			AddDummy(dialogSheet);
			ClearStatuses();
		}

		/// <summary>
		/// The dummy is checked first, so repeated deaths don't add it to allAgents twice.
		/// </summary>
		private void AddDummy(CharacterSheet dialogSheet)
		{
			var dummy = _move.Context.GetDummy();
			dummy.SetSheet(dialogSheet);

			if(_deathSequence.allAgents.Contains(dummy).IsFalse())
				_deathSequence.allAgents.Add(dummy);
		}

		private void ClearStatuses()
		{
			foreach(var player in _move.Context.playerParty.Instances)
				player.ClearStatuses();
		}

		/// <summary>
		/// The boss's death animation is followed by clearing its view, then the lava fall.
		/// </summary>
		private IEnumerator DeathStart()
		{
			var context = _move.Context;

			yield return context.Focus();

			yield return context.PlayAnimCancelLoop("deathBegin");
			context.flow.Camera.FocusCenter();

			context.jkP3.JkView.ClearAll();

			yield return FallInLava();
		}

		/// <summary>
		/// The PPU zoom runs as a separate coroutine while the camera focuses the boss, and both
		/// are awaited. zoomPPU defaults to 136.
		/// </summary>
		private IEnumerator ZoomIn()
		{
			var flow = _move.Context.flow;
			var zoom = CoroutineHelper.StartCoroutine(flow.Camera.PPURoutine(_deathSequence.zoomPPU));
			yield return flow.FocusBoss(_deathSequence.zoomOffset);
			yield return zoom;
		}

		/// <summary>
		/// The zoom-out runs alongside the deathEnd animation, and both must finish.
		/// </summary>
		private IEnumerator DeathEnd()
		{
			var zoomOut = CoroutineHelper.StartCoroutine(ZoomOut());
			yield return _move.Context.PlayAnim("deathEnd");
			yield return zoomOut;
		}

		private IEnumerator ZoomOut()
		{
			var zoom = CoroutineHelper.StartCoroutine(_move.Context.flow.Camera.ResetPPU());
			yield return _move.Context.flow.FocusBoss(_deathSequence.zoomOutOffset);
			yield return zoom;
		}

		private IEnumerator ResetDeath()
		{
			_move.Context.LoopAnim("idle");
			yield break;
		}

		#region Lava
		/// <summary>
		/// The laboratory must exist before LerpRoom pools its transform. The room lerp overlaps
		/// the skybox tint. Enemies are killed and the boss moved once the tint ends, then the room
		/// lerp is awaited.
		/// </summary>
		private IEnumerator FallInLava()
		{
			yield return PrepareLaboratory();

			var lerp = CoroutineHelper.StartCoroutine(LerpRoom());

			yield return TintSkybox();

			Context.audioPlayer.Stop(_introSequence.ambiance);
			Context.audioPlayer.Play(_deathSequence.ambiance);

			_move.Context.enemyParty.KillAllImmediate();
			ReplaceJK();

			yield return lerp;
		}

		/// <summary>
		/// The room is loaded only on the first call but is repositioned every time. With the
		/// defaults, position (-5.5, -2.75) and offset 10, it is placed at x -5.5, y -12.75, ready
		/// to rise.
		/// </summary>
		private IEnumerator PrepareLaboratory()
		{
			var transition = _deathSequence.roomTransition;

			if(Laboratory.IsNull())
			{
				yield return transition.laboratoryRoom.Load();
				var room = transition.laboratoryRoom.LoadedPrefab;
				Laboratory = GameObject.Instantiate(room, _move.Context.flow.TacticMap.Grid.transform);
			}

			Laboratory.transform.position = transition.laboratoryPosition.ToVector3() + Vector3.down * transition.verticalOffset;

			yield return null; // safeguard in case the Awake of the room overrides the alpha to 0f

			Laboratory.SetAlpha();
		}

		/// <summary>
		/// Not an iterator: returns null when no overlay exists. Otherwise the alpha is set to 0
		/// and lerped to 1 over lerpDuration, the same 3 s default as the room rise.
		/// </summary>
		private IEnumerator TintSkybox()
		{
			var sky = JkP3Skybox.Overlay;

			if(sky.IsNull())
				return null;

			sky.SafeSetAlpha(0f);
			return sky.LerpAlpha(1f, _deathSequence.roomTransition.lerpDuration);
		}

		/// <summary>
		/// Props are deactivated first. All pooled transforms plus the laboratory rise by
		/// verticalOffset over lerpDuration. The laboratory is then removed from the list and the
		/// rest drop back by the same offset over roomsDropDuration. With the defaults, everything
		/// rises 10 units over 3 s, the laboratory reaches laboratoryPosition, and the other rooms
		/// fall back to their start in 0.5 s.
		/// </summary>
		private IEnumerator LerpRoom()
		{
			var transition = _deathSequence.roomTransition;

			var graph = _move.Context.flow.TacticMap;
			graph.DeactivateAllProps();

			using(graph.PoolTransforms(out var transforms))
			{
				// AddNotNullNoDuplicate keeps the laboratory from being moved twice if the pool
				// already holds it.
				transforms.AddNotNullNoDuplicate(Laboratory.transform);

				var offset = Vector3.up * transition.verticalOffset;
				yield return transforms.LerpPositions(transition.lerpDuration, offset);

				transforms.Remove(Laboratory.transform);

				yield return transforms.LerpPositions(transition.roomsDropDuration, -offset);
			}

			yield return LavaFx();
		}

		/// <summary>
		/// Only the first spawn point returned is used; returning inside the using still disposes
		/// the pool. If there are none, the boss is not moved.
		/// </summary>
		private void ReplaceJK()
		{
			using(_move.Context.Graph.PoolSpecialSpawnPointDirections(_deathSequence.deathPosition, true, out var jkSpawnpoints))
				foreach(var kvp in jkSpawnpoints)
				{
					_move.Context.jkP3.MoveImmediate(kvp.Key, kvp.Value);
					_move.Context.jkP3.JkView.ClearAll();
					return;
				}
		}
		#endregion

		#region Dialogs
		/// <summary>
		/// Each dialog runs alongside head animations: the first under the talkie loop, and the
		/// second while deathTalkieEnd plays, with the death music starting between them. After
		/// deathRage, the third plays under deathTalkLoop. The loop is cancelled after the head
		/// scope closes.
		/// </summary>
		private IEnumerator Dialogs()
		{
			var view = _move.Context.jkP3.JkView;

			yield return _move.Context.PlayAnimCancelLoop("deathNext");
			using(view.HeadActivationScope())
			{
				_move.Context.LoopAnim("deathLoop");
				view.HeadLoop("deathLoop");
				yield return ZoomIn();
				var firstDialog = CoroutineHelper.StartCoroutine(PlaySequence(_deathSequence.first));

				yield return view.HeadAnim("deathTalkieBegin");

				view.HeadLoop("deathTalkie");

				yield return firstDialog;

				Context.audioPlayer.PlayMusic(_deathSequence.music, true);
				var secondDialog = CoroutineHelper.StartCoroutine(PlaySequence(_deathSequence.second));

				yield return view.HeadAnim("deathTalkieEnd");

				yield return secondDialog;

				yield return view.HeadAnim("deathRage");

				var thirdDialog = CoroutineHelper.StartCoroutine(PlaySequence(_deathSequence.third));

				view.HeadLoop("deathTalkLoop");

				yield return thirdDialog;
			}
			view.CancelLoop();
		}

		/// <summary>
		/// The sequence delay is in frames, and the lines then play strictly one after another.
		/// </summary>
		public IEnumerator PlaySequence(DialogSequence sequence)
		{
			yield return Tick.WaitForFrames(sequence.delay); 

			foreach(var line in sequence.dialogs)
				yield return PlayLine(line, sequence.sfx);
		}

		/// <summary>
		/// Each line waits its own frame delay and is spoken by the dummy for line.duration.
		/// </summary>
		private IEnumerator PlayLine(DialogEntry line, bool sfx)
		{
			yield return Tick.WaitForFrames(line.delay);
			var context = _move.Context;
			yield return context.narration.PlayMordenText(context.GetDummy(), line.text, line.duration, sfx);
		}
		#endregion

		#region Fx
		private IEnumerator LavaFx()
		{
			using(PoolPositions(out var positions))
				yield return PlayFxs(positions);
		}

		/// <summary>
		/// Collects the elevated position of each graph node that has no Hole prop module, without
		/// duplicates. The caller must dispose the returned pool, as LavaFx does with using.
		/// </summary>
		private PoolableList<Vector3> PoolPositions(out List<Vector3> positions)
		{
			var pool = PoolableList<Vector3>.Pool(out positions);

			var graph = _move.Context.Graph;

			using(graph.PoolAllNodes(out var nodes))
				foreach(var node in nodes)
				{
					if(graph.HasPropModule<Hole>(node).IsFalse())
						positions.AddNotNullNoDuplicate(node.ElevatedPosition);
				}

			return pool;
		}

		/// <summary>
		/// Creates one lava effect per position with a random flip, sharing one sorting order and
		/// layer. It waits for all effects to play in parallel, then frees them.
		/// </summary>
		private IEnumerator PlayFxs(List<Vector3> positions)
		{
			using(PoolableList<FxConfig>.Pool(out var fxs))
			{
				var fxOrder = _deathSequence.roomTransition.fxOrder;
				var layer = _deathSequence.roomTransition.fxLayer;
				var flip = false;
				var handle = _deathSequence.roomTransition.lavaFx;
				foreach(var pos in positions)
				{
					flip = RandomHelper.FlipCoin();
					fxs.Add(handle.Get(pos, flip, fxOrder, layer));
				}

				yield return CoroutineHelper.StartCoroutine(FxPlayer.PlayParallel(fxs));
				fxs.FreeAndClear();
			}
		}
		#endregion
		#endregion

		private SExtraControls ExtraControls { get; set; }

		#region Serializable classes
		/// <summary>
		/// Delays and durations are in seconds, as they feed RentetorWaitForSeconds and lerps.
		/// </summary>
		[System.Serializable]
		private class IntroSequence
		{
			public AudioEvent music;

			public AudioEvent ambiance;

			public Vector2    initialCameraOffset = new Vector2(0f, -5f);
			public float      delayBeforeCameraLerp = 1f;
			public float      cameraLerpDuration = 1f;
			public Vector2    targetCameraOffset = new Vector2(0f, 1f);

			public Vector2 jkOffset = new Vector2(0f, -5f);
			public float   jkLerpDuration = 1f;
			public float   delayBeforeLerp = 0.5f;
			public float   delayBeforeAnim = 0.5f;
			public float   delayBeforeGoBack = 0.5f;

			public float delayBeforeResumeAudio;
		}

		[System.Serializable]
		private class DeathSequence
		{
			public AudioEvent      audio;
			public SpecialSpawnData deathPosition;

			public RoomTransition roomTransition;

			public AudioEvent ambiance;
			public AudioEvent music;

			public int        zoomPPU = 136;
			public Vector2    zoomOffset;
			public Vector2    zoomOutOffset;

			public CharacterSheet dialogSheet;
			/// <summary>
			/// Receives the dialog dummy through AddDummy.
			/// </summary>
			public CharacterInstanceList allAgents;
			public DialogSequence first;
			public DialogSequence second;
			public DialogSequence third;
		}

		[System.Serializable]
		private class RoomTransition
		{
			public RoomHandle    laboratoryRoom;
			public FxHandle lavaFx;
			public string fxLayer;
			public int fxOrder;
	
			private IEnumerable<string> GetLayers()
			{
				foreach(var layer in SortingLayer.layers)
					yield return layer.name;
			}

			public Vector2       laboratoryPosition = new Vector2(-5.5f, -2.75f);
			public float         verticalOffset = 10f;
			public float         lerpDuration = 3f;
			public float         roomsDropDuration = 0.5f;
		}

		/// <summary>
		/// delay is a frame count given to Tick.WaitForFrames before the first line; sfx is passed
		/// to each narration line.
		/// </summary>
		[System.Serializable]
		public class DialogSequence
		{
			public int                delay;
			public List<DialogEntry> dialogs;

			public bool sfx = true;
		}

		[System.Serializable]
		public class DialogEntry
		{
			/// <summary>
			/// delay counts frames before this line; duration is given to the narration call.
			/// </summary>
			public int                   delay;
			public Rentetor.Tools.Localization.LocalizedStringHandler text;
			public float                 duration = 1f;
		}
		#endregion
	}
}
