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

        public bool Visible { get; private set; } = true;
        public string CurrentAnim { get; private set; }
        public SpriteRenderer Renderer => _renderer;

        public void Hide() => Visible = false;

        public void SetVisible() => Visible = true;

        public void Show() => Visible = true;

        public IEnumerator LerpColor(Color color, float duration)
        {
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
