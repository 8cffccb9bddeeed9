using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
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

        public bool Visible { get; protected set; } = true;
        public string CurrentAnim { get; protected set; }
        public SpriteRenderer Renderer => _renderer;

        public void Hide() => Visible = false;

        public void SetVisible() => Visible = true;

        public void Show() => Visible = true;

        public int SortingOrder { get; private set; }
        public bool Corpse { get; private set; }

        public void SetSortingOrder(int order) => SortingOrder = order;

        public void ShowCorpse(EDirection direction) => Corpse = true;

        public void ResetDirection(EDirection direction) => Corpse = false;

        public void ForceSetColor(Color color)
        {
            if (_renderer != null)
            {
                _renderer.color = color;
            }
        }

        public virtual void CancelLoop()
        {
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
            Color start = _renderer.color;
            for (float time = 0; time < duration; time += Time.deltaTime)
            {
                _renderer.color = Color.Lerp(start, color, time / duration);
                yield return null;
            }
            _renderer.color = color;
        }

        public IEnumerator PlayAnimRoutine(string anim, EDirection direction)
        {
            CurrentAnim = anim;
            yield break;
        }
    }
}
