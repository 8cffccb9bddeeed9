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


        /// <summary>
        /// Turns the boss to the direction, keeping the animation that plays.
        /// </summary>
        public void BossSetDirection(EDirection direction)
        {
            CurrentDirection = direction;
            if (Renderer != null)
            {
                Renderer.flipX = GetFlipLocal(direction);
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
            if (Renderer != null)
            {
                Renderer.flipX = GetFlipLocal(direction);
            }
        }

        public void LoopAnim(string loop) => Loop = loop;

        public override void CancelLoop() => Loop = null;

        [SerializeField] protected UnityEngine.Rendering.SortingGroup _sortingGroup;

        public void BossLoopAnim(string loop) => Loop = loop;

        /// <summary>
        /// Plays the animation, then loops the loop one when given.
        /// </summary>
        public IEnumerator BossPlay(string anim, string loop = null)
        {
            yield return PlayAnimRoutine(anim, CurrentDirection);
            if (loop != null)
            {
                Loop = loop;
            }
        }

        public void Freeze()
        {
        }

        public void Resume()
        {
        }

        public void CopyAnims(BossInstanceView view) => Loop = view.Loop;

        public void SetLayerOrder(int layerId, int order)
        {
            SetSortingOrder(order);
            if (_sortingGroup != null)
            {
                _sortingGroup.sortingOrder = order;
            }
        }

        /// <summary>
        /// Puts the view, and so the boss it shows, on the node; performEndMove ends a move there.
        /// </summary>
        public void SetNode(Pathfinding.Node node, bool performEndMove)
        {
            var boss = GetComponent<BossInstance>();
            if (boss != null)
            {
                boss.StandOn(node);
            }
            else if (node != null)
            {
                transform.position = node.ElevatedPosition;
            }
        }

        public void PlayLoop(string loop, EDirection direction)
        {
            CurrentDirection = direction;
            Loop = ResolveAnim(loop, direction);
        }

        public virtual IEnumerator Attack(EDirection direction) => PlayAnimRoutine("attack", direction);

        public void SetMaterialIgnoreDepth(Material material)
        {
            if (Renderer != null)
            {
                Renderer.material = material;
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

        public override IEnumerator TakeDamage(EDirection direction, string weapon)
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
