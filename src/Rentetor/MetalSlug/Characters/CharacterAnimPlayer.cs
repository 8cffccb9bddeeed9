using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.Characters
{
    /// <summary>
    /// Plays a character part's animations frame by frame; here an animation ends at once.
    /// </summary>
    public class CharacterAnimPlayer : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;

        public SpriteRenderer Renderer => _renderer;
        public OrientedMsAnimation Current { get; private set; }
        public bool Looping { get; private set; }

        public void InitTick()
        {
        }

        public void StopTick()
        {
        }

        public void Loop(OrientedMsAnimation animation, bool flip)
        {
            Current = animation;
            Looping = true;
        }

        public void PlayOnce(OrientedMsAnimation animation, bool flip)
        {
            Current = animation;
            Looping = false;
        }

        /// <summary>
        /// Stops the looping animation; one played once is left to end.
        /// </summary>
        public void CancelLoop()
        {
            if (Looping)
            {
                Current = null;
                Looping = false;
            }
        }

        public IEnumerator PlayRoutine(OrientedMsAnimation animation, bool flip)
        {
            PlayOnce(animation, flip);
            yield break;
        }

        /// <summary>
        /// Waits until the animation is no longer the one playing, or has ended.
        /// </summary>
        public IEnumerator WaitForCurrentChange(OrientedMsAnimation animation)
        {
            while (Current == animation && Looping)
            {
                yield return null;
            }
        }
    }
}
