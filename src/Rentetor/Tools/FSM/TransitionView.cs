using System.Collections;
using Rentetor.Helpers.Coroutines;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// A view played between two states of the flow; the flow waits for its run to end.
    /// </summary>
    public abstract class TransitionView : MonoBehaviour
    {
        protected abstract IEnumerator GetRun();

        /// <summary>
        /// Plays the transition; a transition with nothing to run ends at once.
        /// </summary>
        public IEnumerator Run()
        {
            var run = GetRun();
            if (run != null)
            {
                yield return run;
            }
        }
    }
}
