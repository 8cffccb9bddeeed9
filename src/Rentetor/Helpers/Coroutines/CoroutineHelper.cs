using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Helpers.Coroutines
{
    /// <summary>
    /// Starts coroutines that belong to no behaviour, on one hidden runner object.
    /// </summary>
    public static class CoroutineHelper
    {
        private sealed class Runner : MonoBehaviour
        {
        }

        private static Runner _runner;

        /// <summary>
        /// A routine that ends at once, for callers that must hand back something to run.
        /// </summary>
        public static IEnumerator NoWait
        {
            get { yield break; }
        }

        public static WaitForRentetorCoroutine StartCoroutine(this IEnumerator routine)
        {
            if (_runner == null)
            {
                _runner = new GameObject(nameof(CoroutineHelper)).AddComponent<Runner>();
            }
            var handle = new WaitForRentetorCoroutine();
            _runner.StartCoroutine(handle.Wrap(routine));
            return handle;
        }

        public static void StartAndAddRoutine(this IEnumerator routine, List<WaitForRentetorCoroutine> routines)
            => routines.Add(StartCoroutine(routine));

        public static void StartAndAddRoutine(this List<WaitForRentetorCoroutine> routines, IEnumerator routine)
            => routines.Add(StartCoroutine(routine));

        /// <summary>
        /// Waits until every routine in the list has ended.
        /// </summary>
        public static IEnumerator WaitForRoutines(this List<WaitForRentetorCoroutine> routines)
        {
            foreach (var routine in routines)
            {
                yield return routine;
            }
        }

        /// <summary>
        /// Moves the transform to the position in a straight line over the duration.
        /// </summary>
        public static IEnumerator LerpPosition(this Transform transform, float duration, Vector3 position)
        {
            Vector3 start = transform.position;
            for (float time = 0; time < duration; time += Time.deltaTime)
            {
                transform.position = Vector3.Lerp(start, position, time / duration);
                yield return null;
            }
            transform.position = position;
        }
    }

    /// <summary>
    /// Handle of a coroutine started by CoroutineHelper; yielding it waits for the end.
    /// </summary>
    public class WaitForRentetorCoroutine : CustomYieldInstruction
    {
        public bool IsDone { get; private set; }

        public override bool keepWaiting => !IsDone;

        internal IEnumerator Wrap(IEnumerator routine)
        {
            try
            {
                if (routine != null)
                {
                    yield return routine;
                }
            }
            finally
            {
                IsDone = true;
            }
        }
    }

    /// <summary>
    /// Waits the given seconds of game time; zero or less goes on at once.
    /// </summary>
    public class RentetorWaitForSeconds : CustomYieldInstruction
    {
        private readonly float _end;

        public RentetorWaitForSeconds(float seconds)
        {
            _end = Time.time + seconds;
        }

        public override bool keepWaiting => Time.time < _end;
    }
}
