using UnityEngine;

namespace Rentetor.Tools.Tutorials
{
    /// <summary>
    /// A condition that a tutorial waits for before it shows.
    /// </summary>
    public abstract class TutorialCondition : ScriptableObject
    {
        /// <summary>
        /// True when the tutorial may show now.
        /// </summary>
        public bool IsMet() => Compute();

        protected abstract bool Compute();
    }
}
