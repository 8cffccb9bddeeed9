using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// How a unit shows: visible or not, its colour and its animation. Animations are named
    /// placeholders that end at once.
    /// </summary>
    public class CharacterInstanceView : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] protected CharacterAnimPlayer _animPlayer;
        [SerializeField] protected SpriteRenderer _shadow;

        private readonly Dictionary<(string, EDirection), OrientedMsAnimation> _animations = new();

        public bool Visible { get; protected set; } = true;
        public string CurrentAnim { get; protected set; }
        public SpriteRenderer Renderer => _renderer;

        public void Hide() => Visible = false;

        public void SetVisible() => Visible = true;

        public void Show() => Visible = true;

        public void SetSortingOrder(int order)
        {
        }

        public void ShowCorpse(EDirection direction)
        {
        }

        /// <summary>
        /// Stands the unit up facing the direction; a value that is no grid direction keeps the
        /// facing.
        /// </summary>
        public void ResetDirection(EDirection direction)
        {
            if (direction < EDirection.MAX)
            {
                CurrentDirection = direction;
            }
        }

        public void ForceSetColor(Color color)
        {
            if (_renderer != null)
            {
                _renderer.color = color;
            }
        }

        public virtual void CancelLoop()
        {
            Loop = null;
            if (_animPlayer.IsNotNull())
            {
                _animPlayer.CancelLoop();
            }
        }

        /// <summary>
        /// The sprites face right: they are flipped to face left.
        /// </summary>
        public static bool GetFlip(EDirection direction) => direction is EDirection.LEFT or EDirection.UP_LEFT or EDirection.DOWN_LEFT;

        public IEnumerator LerpColor(Color color, float duration)
        {
            if (_renderer == null)
            {
                yield break;
            }
            yield return CoroutineHelper.Lerp(() => _renderer.color, value => _renderer.color = value, Color.Lerp, color, duration);
        }

        public IEnumerator PlayAnimRoutine(string anim, EDirection direction)
        {
            CurrentAnim = ResolveAnim(anim, direction);
            yield break;
        }

        /// <summary>
        /// The clip name the view plays for the animation.
        /// </summary>
        protected virtual string ResolveAnim(string anim, EDirection direction) => anim;

        #region Facing and animations

        public EDirection CurrentDirection { get; protected set; } = EDirection.DOWN;
        public Node CurrentNode => GetComponent<CharacterInstance>()?.CurrentNode;
        /// <summary>
        /// The animation looping under the ones played once; null when none loops.
        /// </summary>
        public string Loop { get; protected set; }

        /// <summary>
        /// The animation of that name facing the direction; the same object each time it is asked.
        /// </summary>
        public OrientedMsAnimation GetAnimation(string anim, EDirection direction)
        {
            if (!_animations.TryGetValue((anim, direction), out var animation))
            {
                _animations[(anim, direction)] = animation = new OrientedMsAnimation($"{anim} {direction}");
            }
            return animation;
        }

        /// <summary>
        /// Plays the animation once facing the direction, then goes back to the loop.
        /// </summary>
        public IEnumerator PlayAnimRoutine(string anim, EDirection direction, string attackerWeapon, bool waitEnd = true)
        {
            ResetDirection(direction);
            if (_animPlayer.IsNotNull())
            {
                _animPlayer.PlayOnce(GetAnimation(anim, CurrentDirection), waitEnd);
            }
            yield return PlayAnimRoutine(anim, CurrentDirection);
        }

        public void LoopAnim(string anim, EDirection direction)
        {
            ResetDirection(direction);
            Loop = anim;
            if (_animPlayer.IsNotNull())
            {
                _animPlayer.Loop(GetAnimation(anim, CurrentDirection), true);
            }
        }

        /// <summary>
        /// Stops the loop and the animation playing.
        /// </summary>
        public virtual void ClearAll()
        {
            CancelLoop();
            CurrentAnim = null;
        }

        #endregion

        #region Visibility

        /// <summary>
        /// Shows the unit and its shadow, as when it comes into the fight.
        /// </summary>
        public virtual void Reveal()
        {
            Show();
            ShowShadow(true);
        }

        public void ShowShadow(bool show)
        {
            if (_shadow.IsNotNull())
            {
                _shadow.enabled = show;
            }
        }

        /// <summary>
        /// Sets the shadow's alpha along the curve, from 0 to 1 over the frames.
        /// </summary>
        protected IEnumerator ShadowAlphaCurve(AnimationCurve curve, int frames)
        {
            ShowShadow(true);
            for (int frame = 0; frame < frames; frame++)
            {
                _shadow.SetColorAlpha(curve.Evaluate((float)frame / frames));
                yield return null;
            }
            _shadow.SetColorAlpha(curve.Evaluate(1));
        }

        #endregion

        #region Life

        /// <summary>
        /// The death animation facing the direction the blow came from.
        /// </summary>
        public virtual IEnumerator Die(EDirection direction, string attackerWeapon)
        {
            CancelLoop();
            yield return PlayAnimRoutine("death", direction, attackerWeapon);
        }

        public virtual IEnumerator TakeDamage(EDirection direction, string attackerWeapon)
        {
            yield return PlayAnimRoutine("hit", direction, attackerWeapon);
        }

        #endregion
    }
}
