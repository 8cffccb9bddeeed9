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
    public class BossInstanceView : CharacterInstanceView
    {
        [SerializeField] private CharacterAnimationsTable _animations;
        /// <summary>
        /// The weapon the boss holds, for the views whose animations depend on it.
        /// </summary>
        protected string _weapon;

        public EDirection CurrentDirection { get; private set; } = EDirection.DOWN;
        public string Loop { get; private set; }
        public Node Node { get; private set; }
        public int SortingLayerId { get; private set; }

        /// <summary>
        /// Loops the move or idle animation facing the direction.
        /// </summary>
        public void BossLoopAnim(bool moving, EDirection direction)
        {
            CurrentDirection = direction;
            Loop = ResolveAnim(moving ? "Move" : "Idle", direction);
            if (Renderer != null)
            {
                Renderer.flipX = GetFlipLocal(direction);
            }
        }

        public void LoopAnim(string loop) => Loop = loop;

        public override void CancelLoop() => Loop = null;

        [SerializeField] protected UnityEngine.Rendering.SortingGroup _sortingGroup;

        public bool Frozen { get; private set; }

        /// <summary>
        /// Plays the animation, then loops the loop one.
        /// </summary>
        public IEnumerator BossPlay(string anim, string loop)
        {
            yield return PlayAnimRoutine(anim, CurrentDirection);
            if (loop != null)
            {
                Loop = loop;
            }
        }

        public Characters.OrientedMsAnimation GetAnimation(string anim, EDirection direction) => new(anim);

        public void Freeze() => Frozen = true;

        public void Resume() => Frozen = false;

        public void ClearAll()
        {
            Loop = null;
            Frozen = false;
        }

        public void CopyAnims(BossInstanceView view) => Loop = view.Loop;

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
            if (Renderer != null)
            {
                Renderer.flipX = GetFlipLocal(direction);
            }
        }

        public virtual IEnumerator Attack(EDirection direction) => PlayAnimRoutine("attack", direction);

        public virtual IEnumerator Die(EDirection direction, string attackerWeapon) => PlayAnimRoutine("Death", direction);

        /// <summary>
        /// Stands the view on the node (none while the boss is off the grid); performEndMove ends a
        /// move there.
        /// </summary>
        public void SetNode(Node node, bool performEndMove)
        {
            Node = node;
            if (node != null)
            {
                transform.position = node.ElevatedPosition;
            }
        }

        public void SetMaterialIgnoreDepth(Material material)
        {
            if (Renderer != null)
            {
                Renderer.material = material;
            }
        }

        public void SetLayerOrder(int sortingLayerId, int sortingOrder)
        {
            SortingLayerId = sortingLayerId;
            SetSortingOrder(sortingOrder);
            if (_sortingGroup != null)
            {
                _sortingGroup.sortingOrder = sortingOrder;
            }
        }

        /// <summary>
        /// The clip name the view plays for the animation: the table's oriented clip when the view
        /// has a table, the view's name for it otherwise.
        /// </summary>
        protected override string ResolveAnim(string anim, EDirection direction)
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
            if (Renderer == null)
            {
                yield break;
            }
            Renderer.enabled = false;
            yield return new WaitForSeconds(duration);
            Renderer.enabled = true;
        }

        /// <summary>
        /// The sprites face right: they are flipped to face left.
        /// </summary>
        protected virtual bool GetFlipLocal(EDirection direction) => direction is EDirection.LEFT or EDirection.UP_LEFT or EDirection.DOWN_LEFT;

        protected virtual bool IsFrontLocal(EDirection direction) => direction is EDirection.DOWN or EDirection.DOWN_LEFT or EDirection.DOWN_RIGHT;
    }
}
