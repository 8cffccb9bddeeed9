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
    /// one played once is current until its routine ends, then the loop is current again.
    /// </summary>
    public class CharacterAnimPlayer : MonoBehaviour
    {
        private OrientedMsAnimation _loop;

        public OrientedMsAnimation Current { get; private set; }

        public void PlayOnce(OrientedMsAnimation animation, bool waitEnd) => Current = animation;

        internal void EndOnce() => Current = _loop;

        public void Loop(OrientedMsAnimation animation, bool restart) => Current = _loop = animation;

        public void CancelLoop()
        {
            if (Current == _loop)
            {
                Current = null;
            }
            _loop = null;
        }

        /// <summary>
        /// Waits until another animation than this one is current.
        /// </summary>
        public IEnumerator WaitForCurrentChange(OrientedMsAnimation animation)
        {
            while (Current == animation)
            {
                yield return null;
            }
        }
    }
}
