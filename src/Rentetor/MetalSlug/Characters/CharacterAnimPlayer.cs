using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.Characters
{
    /// <summary>
    /// An animation of a unit seen from one direction. A named placeholder: it has no frames.
    /// </summary>
    public class OrientedMsAnimation
    {
        public OrientedMsAnimation(string name, EDirection direction)
        {
            Name = name;
            Direction = direction;
        }

        public string Name { get; }
        public EDirection Direction { get; }

        public override string ToString() => $"{Name} {Direction}";
    }

    /// <summary>
    /// Plays a unit's animations: one played once over a loop. Animations have no frames here, so
    /// one played once is current for the frame it starts in, then the loop is current again.
    /// </summary>
    public class CharacterAnimPlayer : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;

        private OrientedMsAnimation _loop;
        private OrientedMsAnimation _once;
        private int _onceFrame = -1;

        public OrientedMsAnimation Current => _once != null && Time.frameCount == _onceFrame ? _once : _loop;
        public SpriteRenderer Renderer => _renderer;

        public void PlayOnce(OrientedMsAnimation animation, bool flip)
        {
            _once = animation;
            _onceFrame = Time.frameCount;
        }

        public void Loop(OrientedMsAnimation animation, bool flip) => _loop = animation;

        public void CancelLoop() => _loop = null;

        /// <summary>
        /// Waits until another animation than this one is current.
        /// </summary>
        public IEnumerator WaitForCurrentChange(OrientedMsAnimation animation)
        {
            while (Current == animation && animation != null)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Starts and stops the ticking of the player's animations; they have no frames to tick.
        /// </summary>
        public void InitTick()
        {
        }

        public void StopTick()
        {
        }
    }
}
