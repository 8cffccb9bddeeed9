/*
 * Presentation for the Allen O'Neil character. It redirects death animations to a fixed direction
 * and plays an intro in which the boss arrives and its shadow fades in while a boss announcement
 * interrupts partway. It also plays a helicopter exit: a cry, then the helicopter fading and
 * moving in, the character jumping in, and the helicopter leaving. The helicopter motions are
 * DOTween sequences driven by serialized durations and curves, and the door and loop clips are
 * `FxHandle` animations. The generic `Reveal` is disabled, so the boss only becomes visible
 * through the intro.
 */
using System.Collections;
using DG.Tweening;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.Annoncement;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;
using Values;
using AudioPlayer = Rentetor.Tools.Audio.AudioPlayer;

namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
	class AllenONeilCharacterInstanceView : CharacterInstanceView
	{
		[SerializeField]
		BossAnnoncementsReference _annoncementReference;
		[SerializeField]
		TacticMapFlowManager _flow;
		[SerializeField]
		int _playIntroAnnoncementAtFrame;
		[SerializeField]
		Vector3 _introCameraFocusOffset;
		[SerializeField]
		int _shadowAnimationDuration;
		[SerializeField]
		AnimationCurve _shadowAlphaIntro;
		[SerializeField]
		CharacterAnimPlayer _helicopterPlayer;
		[SerializeField]
		FloatValueRef _appearFadeDuration;
		[SerializeField]
		CurveValueRef _appearFadeCurve;
		[SerializeField]
		FloatValueRef _appearMoveDuration;
		[SerializeField]
		CurveValueRef _appearMoveLerpCurve;
		[SerializeField]
		Vector3ValueRef _appearOffsetStartPosition;
		[SerializeField]
		FxHandle _closedLoopAnim;
		[SerializeField]
		FxHandle _openDoorAnim;
		[SerializeField]
		FxHandle _openLoopAnim;
		[SerializeField]
		FxHandle _jumpInAnim;
		[SerializeField]
		FxHandle _oneilLoopAnim;
		[SerializeField]
		FxHandle _tileAnim;
		[SerializeField]
		FloatValueRef _leaveFadeDuration;
		[SerializeField]
		CurveValueRef _leaveFadeCurve;
		[SerializeField]
		FloatValueRef _leaveMoveDuration;
		[SerializeField]
		CurveValueRef _leaveMoveLerpCurve;
		[SerializeField]
		Vector3ValueRef _leaveOffsetEndPosition;
		[SerializeField]
		AudioPlayer _audioPlayer;
		[SerializeField]
		AudioEvent _deathSfx;
		[SerializeField]
		AudioEvent _helicopterSfx;
		[SerializeField]
		AudioEvent _helicopterStopSfx;
		[SerializeField]
		EDirection _deathDirection = EDirection.East;
		[SerializeField]
		string _deathStart = "deathStart";
		[SerializeField]
		string _deathLoop = "deathloop";
		[SerializeField]
		string _deathCry = "deathCry";
		[SerializeField]
		string _introArrival = "arrival";
		TacticMapCamera Camera => _flow.Camera;

		/// <summary>
		/// Set by `Die` and never cleared here. Once set, every later `TakeDamage` puts the death
		/// loop back after the base hit animation.
		/// </summary>
		bool PlayDeath;

		public override IEnumerator Die(EDirection direction, string attackerWeapon)
		{
			PlayDeath = true;
			// `EDirection.UP` in `_deathDirection` means "keep the incoming direction"; any other
			// value replaces it.
			if(_deathDirection != EDirection.UP)
				direction = _deathDirection;
			_audioPlayer.SafePlay(_deathSfx, transform);
			// The loop is set first, then the one-shot death-start routine is returned for the
			// caller to run.
			LoopAnim(_deathLoop, direction);
			return PlayAnimRoutine(_deathStart, direction, attackerWeapon);
		}

		public override IEnumerator TakeDamage(EDirection direction, string attackerWeapon)
		{
			yield return base.TakeDamage(direction, attackerWeapon);
			if(PlayDeath)
				LoopAnim(_deathLoop, direction);
		}

		/// <summary>
		/// The order matters: the cry plays, the helicopter is shown and starts ticking, then it
		/// appears, the character jumps in and the helicopter leaves. Finally its ticking stops and
		/// it is hidden again.
		/// </summary>
		internal IEnumerator PlayLeftMap()
		{
			const bool flip = false;
			EDirection direction = CurrentDirection;
			if(_deathDirection != EDirection.UP)
				direction = _deathDirection;
			CharacterAnimPlayer helicopter = _helicopterPlayer;
			CharacterAnimPlayer anim = _animPlayer;
			yield return PlayAnimRoutine(_deathCry, direction, string.Empty);
			helicopter.SafeSetGameobjectActive(true);
			helicopter.InitTick();
			yield return PlayAppear(helicopter,flip);
			yield return PlayJumpIn(anim, helicopter,flip);
			yield return PlayLeave(helicopter,flip);
			helicopter.StopTick();
			helicopter.SafeSetGameobjectActive(false);
		}

		internal IEnumerator PrepareIntro()
		{
			Debug.Log("<color=yellow>Allen ONeil PLAY INTRO</color>",this);
			yield return Camera?.FocusNode(CurrentNode, _introCameraFocusOffset);
		}

		internal IEnumerator PlayIntro(EDirection direction, BossSheet bossSheet, AudioEvent introSfx)
		{
			// The shadow starts fully transparent and is raised by `_shadowAlphaIntro` over
			// `_shadowAnimationDuration`, in parallel with the arrival animation.
			_shadow.SetColorAlpha(0);
			BossReveal();
			WaitForRentetorCoroutine shadowRoutine = CoroutineHelper.StartCoroutine(ShadowAlphaCurve(_shadowAlphaIntro, _shadowAnimationDuration));
			WaitForRentetorCoroutine introRoutine = CoroutineHelper.StartCoroutine(IntroAnim(direction));
			IAudioEventPlayer audio = _audioPlayer.SafePlay(introSfx, this);
			// After `_playIntroAnnoncementAtFrame` frames, the intro sound and `Tick` are frozen
			// while the announcement plays, then both resume together. `audio` may be null, so it
			// is null-conditioned.
			yield return Tick.WaitForFrames(_playIntroAnnoncementAtFrame);
			audio?.Pause();
			Tick.Pause(true);
			yield return _annoncementReference.SafeGetObject().Play(bossSheet);
			audio?.Resume();
			Tick.Pause(false);
			// The method returns only after both parallel routines, the arrival animation and the
			// shadow fade, have been waited on.
			yield return introRoutine;
			yield return shadowRoutine;
		}

		/// <summary>
		/// `Reveal` is overridden to do nothing, so the generic path never shows the boss.
		/// `BossReveal`, called at the start of `PlayIntro`, is the only route to `base.Reveal`.
		/// </summary>
		internal void BossReveal() => base.Reveal();
		public override void Reveal() { }

		IEnumerator IntroAnim(EDirection direction)
		{
			yield return PlayAnimRoutine(_introArrival, direction, string.Empty);
			LoopAnim("idle", CurrentDirection);
		}

		IEnumerator PlayAppear(CharacterAnimPlayer helicopter, bool flip)
		{
			_audioPlayer.SafePlay(_helicopterSfx, helicopter.transform);
			PlayLoop(helicopter, _closedLoopAnim, flip);
			// The helicopter starts at the configured offset with alpha 0. The fade to 1 and the
			// move to local zero are both inserted at time 0, so they run together.
			helicopter.transform.localPosition = _appearOffsetStartPosition.SafeGetOrDefault();
			helicopter.Renderer.SafeSetAlpha(0);
			var sequence = DOTween.Sequence();
			var fade = helicopter.Renderer.DOFade(1f, _appearFadeDuration).SetEase(_appearFadeCurve);
			var move = helicopter.transform.DOLocalMove(Vector3.zero, _appearMoveDuration).SetEase(_appearMoveLerpCurve);
			yield return sequence.Insert(0, fade).Insert(0, move).Play().WaitForCompletion();
			sequence.Kill();
		}

		IEnumerator PlayJumpIn(CharacterAnimPlayer anim, CharacterAnimPlayer helicopter, bool flip)
		{
			PlayLoop(helicopter, _openLoopAnim, flip);
			yield return PlayOnce(helicopter, _openDoorAnim, flip);
			// Passing a default handle reaches `PlayLoop`'s null branch and cancels the
			// character's loop. The tile clip then plays once without being awaited.
			PlayLoop(anim, default, flip);
			PlayOnce(anim, _tileAnim, flip);
			PlayLoop(helicopter, _oneilLoopAnim, flip);
			yield return PlayOnce(helicopter, _jumpInAnim, flip);
		}

		IEnumerator PlayLeave(CharacterAnimPlayer helicopter, bool flip)
		{
			var sequence = DOTween.Sequence();
			var move = helicopter.transform.DOLocalMove(_leaveOffsetEndPosition, _leaveMoveDuration).SetEase(_leaveMoveLerpCurve);
			var fade = helicopter.Renderer.DOFade(0f, _leaveFadeDuration).SetEase(_leaveFadeCurve);
			// The fade is inserted at move duration minus fade duration so both tweens end
			// together. For example, a 2 s move with a 0.5 s fade starts the fade at 1.5 s.
			yield return sequence.Insert(0, move).Insert(_leaveMoveDuration-_leaveFadeDuration, fade).Play().WaitForCompletion();
			sequence.Kill();
			_audioPlayer.SafePlay(_helicopterStopSfx, helicopter.transform);
			yield return Camera.FocusNode(CurrentNode);
		}

		/// <summary>
		/// The clip starts immediately and the wait enumerator is returned. A caller that does not
		/// yield it, as in `PlayJumpIn`, gets a fire-and-forget play.
		/// </summary>
		IEnumerator PlayOnce(CharacterAnimPlayer player, FxHandle anim, bool flip)
		{
			OrientedMsAnimation fxClip = FxPlayer.GetAnimation(anim);
			player.PlayOnce(fxClip, flip);
			return player.WaitForCurrentChange(fxClip);
		}

		void PlayLoop(CharacterAnimPlayer player, FxHandle anim, bool flip)
		{
			// A null handle means "stop looping" rather than "play nothing new".
			if (anim == null)
			{
				player.CancelLoop();
				return;
			}
			OrientedMsAnimation targettedFx = FxPlayer.GetAnimation(anim);
			player.Loop(targettedFx, flip);
		}
	}
}
