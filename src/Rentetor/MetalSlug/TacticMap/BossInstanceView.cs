using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// How the boss shows: facing, visibility, the looping animation and the one playing. Animations
    /// are named placeholders that end at once.
    /// </summary>
    public class BossInstanceView : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;

        public EDirection CurrentDirection { get; private set; } = EDirection.DOWN;
        public bool Visible { get; private set; } = true;
        public string CurrentAnim { get; private set; }
        public string Loop { get; private set; }

        public SpriteRenderer Renderer => _renderer;

        public void Show() => Visible = true;

        public void Hide() => Visible = false;

        /// <summary>
        /// Turns the boss to the direction, keeping the animation that plays.
        /// </summary>
        public void BossSetDirection(EDirection direction)
        {
            CurrentDirection = direction;
            if (_renderer != null)
            {
                _renderer.flipX = GetFlipLocal(direction);
            }
        }

        /// <summary>
        /// Puts the view, and so the boss, on the node.
        /// </summary>
        public void SetNode(Node node, bool immediate)
        {
            GetComponent<BossInstance>()?.SetNode(node);
        }

        /// <summary>
        /// Plays the animation, then loops the other one when given.
        /// </summary>
        public IEnumerator BossPlay(string anim, string loop = null)
        {
            yield return PlayAnimRoutine(anim, CurrentDirection);
            if (loop != null)
            {
                LoopAnim(loop);
            }
        }

        /// <summary>
        /// Goes back to the idle loop.
        /// </summary>
        public void SetFallbackIdle()
        {
            CurrentAnim = null;
            Loop = "Idle";
        }

        /// <summary>
        /// Loops the move or idle animation facing the direction.
        /// </summary>
        public void BossLoopAnim(bool moving, EDirection direction)
        {
            CurrentDirection = direction;
            Loop = moving ? "Move" : "Idle";
            if (_renderer != null)
            {
                _renderer.flipX = GetFlipLocal(direction);
            }
        }

        public void LoopAnim(string loop) => Loop = loop;

        public void CancelLoop() => Loop = null;

        public IEnumerator PlayAnimRoutine(string anim, EDirection direction)
        {
            CurrentAnim = anim;
            yield break;
        }

        public virtual IEnumerator TakeDamage(EDirection direction, string weapon)
        {
            yield return HitBlink(0.1f);
        }

        /// <summary>
        /// Hides and shows the renderer for the duration.
        /// </summary>
        public IEnumerator HitBlink(float duration)
        {
            if (_renderer == null)
            {
                yield break;
            }
            _renderer.enabled = false;
            yield return new WaitForSeconds(duration);
            _renderer.enabled = true;
        }

        /// <summary>
        /// The sprites face right: they are flipped to face left.
        /// </summary>
        protected virtual bool GetFlipLocal(EDirection direction) => direction is EDirection.LEFT or EDirection.UP_LEFT or EDirection.DOWN_LEFT;

        protected virtual bool IsFrontLocal(EDirection direction) => direction is EDirection.DOWN or EDirection.DOWN_LEFT or EDirection.DOWN_RIGHT;
    }
}
