/*
 * Drives the visuals of a boss with a separately animated head and a helicopter escape in which a
 * passenger boards. The head shows only inside a disposable scope that activates and ticks its
 * anim player, and hides and stops it on dispose. The helicopter coroutines are built to run in
 * sequence: HelicopterIn saves the sorting order, raises it and slides the helicopter in,
 * HelicopterOpenDoor and HelicopterJumpIn play the boarding animations, and HelicopterOut slides
 * it away, hides both players and restores the saved order. Every animation key is resolved for
 * CurrentDirection, with the same local flip applied.
 */
namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;

    using Rentetor.MetalSlug.Characters;
    using Rentetor.MetalSlug.Pathfinding;
    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.Helpers.Coroutines;
    using Rentetor.Tools.Audio;
    using System;

    public class JupiterKingInstanceView : BossInstanceView
    {
        [Header("Head")]
        [SerializeField]
        private CharacterAnimPlayer _headAnimPlayer;

        [Header("Helicopter")]
        [SerializeField]
        private Transform _helicopterRoot;
        [SerializeField]
        private CharacterAnimPlayer _helicopterAnimPlayer;

        [Header("Morden")]
        [SerializeField]
        private CharacterAnimPlayer _mordenAnimPlayer;

        [SerializeField]
        private AudioPlayer _audioPlayer;
        [SerializeField]
        private AudioEvent _helicopterSfx;
        [SerializeField]
        private AudioEvent _helicopterStopSfx;

        /// <summary>
        /// Sorting order saved by HelicopterIn and restored by HelicopterOut; a second HelicopterIn
        /// before HelicopterOut would overwrite it with 10.
        /// </summary>
        private int PrevSorting { get; set; }

        /// <summary>
        /// Meant for a using block, so the head is hidden and stops ticking however the block
        /// exits.
        /// </summary>
        public IDisposable HeadActivationScope()
        {
            return new JKHeadActivationScope(_headAnimPlayer);
        }
        
        public IEnumerator HeadAnim(string anim)
        {
            // The key is "head" plus the argument, so "Attack" looks up "headAttack".
            OrientedMsAnimation animation = GetAnimation("head" + anim, CurrentDirection);
            bool flip = GetFlipLocal(CurrentDirection);
            _headAnimPlayer.PlayOnce(animation, flip);

            // Resumes once the player's current animation is no longer the one started here.
            yield return _headAnimPlayer.WaitForCurrentChange(animation);
        }
        
        public void HeadLoop(string loop)
        {
            OrientedMsAnimation animation = GetAnimation("head" + loop, CurrentDirection);
            bool flip = GetFlipLocal(CurrentDirection);

            // Returns at once; the loop runs until another call on the head player replaces it.
            _headAnimPlayer.Loop(animation, flip);
        }

        public IEnumerator HelicopterIn(Vector3 offset, float lerpDuration)
        {
            PrevSorting = _sortingGroup.sortingOrder;
            // Saved first so HelicopterOut can undo this raise.
            _sortingGroup.sortingOrder = 10;

            bool flip = GetFlipLocal(CurrentDirection);

            string animationName = "escape_helico_idleClosedDoor";

            OrientedMsAnimation idleAnim = GetAnimation(animationName, CurrentDirection);
            _helicopterAnimPlayer.Loop(idleAnim, flip);
            // The idle loop and the start offset are set before the object is activated, so the
            // helicopter first appears in place and animated.
            _helicopterRoot.localPosition = offset;

            _helicopterAnimPlayer.SafeSetGameobjectActive(true);
            _helicopterAnimPlayer.InitTick();
            _audioPlayer.SafePlay(_helicopterSfx, _helicopterRoot);

            // Sliding to zero brings the helicopter onto the root's parent origin.
            yield return _helicopterRoot.LerpLocalPosition(lerpDuration, Vector3.zero);
        }

        public IEnumerator HelicopterOpenDoor(string general)
        {
            bool flip = GetFlipLocal(CurrentDirection);
            
            // The argument is spliced into the key, so "X" gives "escapeX_helico_doorOpening".
            string animationName = "escape" + general + "_helico_doorOpening";
            string idleOpenName = "escape" + general + "_helico_idleOpenDoor";

            OrientedMsAnimation openAnim = GetAnimation(animationName, CurrentDirection);
            OrientedMsAnimation idleOpenAnim = GetAnimation(idleOpenName, CurrentDirection);

            // The open-door idle starts only after the opening animation finishes.
            yield return _helicopterAnimPlayer.PlayRoutine(openAnim, flip);
            _helicopterAnimPlayer.Loop(idleOpenAnim, flip);
        }

        public IEnumerator HelicopterJumpIn(string general)
        {
            string helicoJumpInAnimation = "escape" + general + "_helico_jumpIn";
            string helicoJumpIdleAnimation = "escape" + general + "_helico_idle";

            string mordenJumpInAnimation = "escapeMorden_helico_jumpIn";
            string mordenJumpIdleAnimation = "escapeMorden_helico_idle";

            OrientedMsAnimation helicoJumpInAnim = GetAnimation(helicoJumpInAnimation, CurrentDirection);
            OrientedMsAnimation helicoJumpIdleAnim = GetAnimation(helicoJumpIdleAnimation, CurrentDirection);

            OrientedMsAnimation mordenJumpInAnim = GetAnimation(mordenJumpInAnimation, CurrentDirection);
            OrientedMsAnimation mordenJumpIdleAnim = GetAnimation(mordenJumpIdleAnimation, CurrentDirection);

            bool flip = GetFlipLocal(CurrentDirection);

            // Started as its own coroutine so the helicopter's jump plays alongside the
            // passenger's instead of before it.
            WaitForRentetorCoroutine helicoJump = _helicopterAnimPlayer.PlayRoutine(helicoJumpInAnim, flip).StartCoroutine();

            _mordenAnimPlayer.SafeSetGameobjectActive(true);
            _mordenAnimPlayer.InitTick();

            yield return _mordenAnimPlayer.PlayRoutine(mordenJumpInAnim, flip);

            // Waited on after the passenger's jump, so both idles start only when the longer of
            // the two animations ends.
            yield return helicoJump;

            _helicopterAnimPlayer.Loop(helicoJumpIdleAnim, flip);
            _mordenAnimPlayer.Loop(mordenJumpIdleAnim, flip);
        }

        public IEnumerator HelicopterOut(Vector3 offset, float lerpDuration)
        {
            // The helicopter leaves before the stop sound plays and the players are hidden.
            yield return _helicopterRoot.LerpLocalPosition(lerpDuration, offset);

            _audioPlayer.SafePlay(_helicopterStopSfx, _helicopterRoot);

            _helicopterAnimPlayer.SafeSetGameobjectActive(false);
            _helicopterAnimPlayer.StopTick();

            _mordenAnimPlayer.SafeSetGameobjectActive(false);
            _mordenAnimPlayer.StopTick();

            _sortingGroup.sortingOrder = PrevSorting;
        }

        public override IEnumerator TakeDamage(EDirection direction, string attackerWeapon)
        {
            // Direction and weapon are ignored; every hit gives the same blink routine with 0.3
            // passed to HitBlink.
            return HitBlink(0.3f);
        }

        /// <summary>
        /// Holds only the player reference, so all copies of this struct act on the same head.
        /// </summary>
        private struct JKHeadActivationScope : IDisposable
        {
            private CharacterAnimPlayer _head;
            
            public JKHeadActivationScope(CharacterAnimPlayer head)
            {
                _head = head;
                
                head.SafeSetGameobjectActive(true);
                head.InitTick();
            }
            
            public void Dispose()
            {
                _head.SafeSetGameobjectActive(false);
                _head.StopTick();
            }
        }
    }
}
