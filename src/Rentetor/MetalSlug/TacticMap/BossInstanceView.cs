using System.Collections;
using Rentetor.MetalSlug.Characters;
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
        [SerializeField] private CharacterAnimationsTable _animations;
        /// <summary>
        /// The weapon the boss holds, for the views whose animations depend on it.
        /// </summary>
        protected string _weapon;

        public EDirection CurrentDirection { get; private set; } = EDirection.DOWN;
        public bool Visible { get; private set; } = true;
        public string CurrentAnim { get; private set; }
        public string Loop { get; private set; }
        public Node Node { get; private set; }
        public int SortingLayerId { get; private set; }

        public void Show() => Visible = true;

        /// <summary>
        /// Loops the move or idle animation facing the direction.
        /// </summary>
        public void BossLoopAnim(bool moving, EDirection direction)
        {
            CurrentDirection = direction;
            Loop = ResolveAnim(moving ? "Move" : "Idle", direction);
            if (_renderer != null)
            {
                _renderer.flipX = GetFlipLocal(direction);
            }
        }

        public void LoopAnim(string loop) => Loop = loop;

        public void CancelLoop() => Loop = null;

        public IEnumerator PlayAnimRoutine(string anim, EDirection direction)
        {
            CurrentAnim = ResolveAnim(anim, direction);
            yield break;
        }

        /// <summary>
        /// Plays the animation, then loops the given one if any; the current loop stops first when
        /// cancelLoop is set.
        /// </summary>
        public IEnumerator PlayAnimRoutine(string anim, EDirection direction, string loop, bool cancelLoop)
        {
            if (cancelLoop)
            {
                CancelLoop();
            }
            yield return PlayAnimRoutine(anim, direction);
            if (loop != null)
            {
                PlayLoop(loop, direction);
            }
        }

        public IEnumerator BossPlay(string anim) => PlayAnimRoutine(anim, CurrentDirection);

        public void PlayLoop(string loop, EDirection direction)
        {
            CurrentDirection = direction;
            Loop = ResolveAnim(loop, direction);
        }

        public void BossLoopAnim(string loop) => Loop = ResolveAnim(loop, CurrentDirection);

        public void SetDirection(EDirection direction)
        {
            CurrentDirection = direction;
            if (_renderer != null)
            {
                _renderer.flipX = GetFlipLocal(direction);
            }
        }

        public virtual IEnumerator Attack(EDirection direction) => PlayAnimRoutine("attack", direction);

        public virtual IEnumerator Die(EDirection direction, string attackerWeapon) => PlayAnimRoutine("Death", direction);

        /// <summary>
        /// Stands the view on the node (none while the boss is off the grid); the sorting of the
        /// renderer follows when updateSorting is set.
        /// </summary>
        public void SetNode(Node node, bool updateSorting)
        {
            Node = node;
            if (node != null)
            {
                transform.position = node.ElevatedPosition;
            }
        }

        public void Hide() => Visible = false;

        public void SetMaterialIgnoreDepth(Material material)
        {
            if (_renderer != null)
            {
                _renderer.material = material;
            }
        }

        public void ForceSetColor(Color color)
        {
            if (_renderer != null)
            {
                _renderer.color = color;
            }
        }

        public void SetLayerOrder(int sortingLayerId, int sortingOrder)
        {
            SortingLayerId = sortingLayerId;
            SetSortingOrder(sortingOrder);
        }

        public void SetSortingOrder(int sortingOrder)
        {
            if (_renderer != null)
            {
                _renderer.sortingOrder = sortingOrder;
            }
        }

        /// <summary>
        /// The clip name the view plays for the animation: the table's oriented clip when the view
        /// has a table, the view's name for it otherwise.
        /// </summary>
        private string ResolveAnim(string anim, EDirection direction)
        {
            var name = GetAnimName(anim);
            if (_animations == null)
            {
                return name;
            }
            var oriented = GetAnimLocal(_animations, name, _weapon, null, null, IsFrontLocal(direction) ? "Front" : "Back");
            return oriented?.ToString() ?? name;
        }

        protected virtual string GetAnimName(string animName) => animName;

        protected virtual OrientedMsAnimation GetAnimLocal(CharacterAnimationsTable table, string requestedAnim, string equippedWeapon,
            string attackerWeapon, string vehicle, string direction, bool onlyAuthorizedFallbacks = false)
            => table.GetAnim(requestedAnim)?.GetOrientedAnim(direction);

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
