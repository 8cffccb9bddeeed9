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
        public static void SafeStopIfRunning(this WaitForRentetorCoroutine routine) => routine?.Stop();

        public static void SafeStopIfRunning(List<WaitForRentetorCoroutine> routines)
        {
            foreach (var routine in routines)
            {
                routine.SafeStopIfRunning();
            }
        }

        public static bool IsNullOrStopped(WaitForRentetorCoroutine routine) => routine == null || routine.IsDone;

        public static IEnumerator Append(this WaitForRentetorCoroutine routine, System.Action next)
        {
            if (routine != null)
            {
                yield return routine;
            }
            next?.Invoke();
        }

        public static IEnumerator LerpPosition(this Transform transform, float duration, Vector3 position, AnimationCurve curve, bool local, bool ignoreTimeScale)
            => local ? transform.LerpLocalPosition(duration, position) : transform.LerpPosition(duration, position);

        public static IEnumerator WaitForCompletion(this UnityEngine.Playables.PlayableDirector director)
        {
            while (director.state == UnityEngine.Playables.PlayState.Playing)
            {
                yield return null;
            }
        }

        public static IEnumerator LerpLocalPosition(this Transform transform, float duration, Vector3 position)
            => Lerp(() => transform.localPosition, value => transform.localPosition = value, Vector3.Lerp, position, duration);

        /// <summary>
        /// Moves the local position from origin by the curve's value over the duration (0 to 1),
        /// as an offset up.
        /// </summary>
        public static IEnumerator LerpLocalPositionVerticalOffset(this Transform transform, float duration, Vector3 origin, AnimationCurve curve)
            => Lerp(() => 0f, value => transform.localPosition = origin + Vector3.up * curve.Evaluate(value), Mathf.Lerp, 1f, duration);

        public static IEnumerator LerpScale(this Transform transform, float duration, Vector3 scale)
            => Lerp(() => transform.localScale, value => transform.localScale = value, Vector3.Lerp, scale, duration);

        /// <summary>
        /// Moves every transform by the offset over the duration, side by side.
        /// </summary>
        public static IEnumerator LerpPositions(this List<Transform> transforms, float duration, Vector3 offset, AnimationCurve curve = null, bool local = false, bool ignoreTimeScale = true)
        {
            var routines = new List<WaitForRentetorCoroutine>();
            foreach (var transform in transforms)
            {
                routines.Add(transform.LerpPosition(duration, transform.position + offset).StartCoroutine());
            }
            yield return routines.WaitForRoutines();
        }

        public static IEnumerator LerpPosition(this Transform transform, float duration, Vector3 position)
            => Lerp(() => transform.position, value => transform.position = value, Vector3.Lerp, position, duration);

        /// <summary>
        /// Sets the value from what get reads at the start to the end, by lerp once a frame over the
        /// duration, then to the end itself.
        /// </summary>
        internal static IEnumerator Lerp<T>(System.Func<T> get, System.Action<T> set, System.Func<T, T, float, T> lerp, T end, float duration)
        {
            T start = get();
            for (float time = 0; time < duration; time += Time.deltaTime)
            {
                set(lerp(start, end, time / duration));
                yield return null;
            }
            set(end);
        }
    }

    /// <summary>
    /// Handle of a coroutine started by CoroutineHelper; yielding it waits for the end.
    /// </summary>
    public class WaitForRentetorCoroutine : CustomYieldInstruction
    {
        public bool IsDone { get; private set; }

        public override bool keepWaiting => !IsDone;

        private bool _stopped;

        /// <summary>
        /// Stops the routine at its next step.
        /// </summary>
        public void Stop() => _stopped = true;

        internal IEnumerator Wrap(IEnumerator routine)
        {
            try
            {
                if (routine != null)
                {
                    var stack = new Stack<IEnumerator>();
                    stack.Push(routine);
                    while (stack.Count > 0 && !_stopped)
                    {
                        var current = stack.Peek();
                        if (!current.MoveNext())
                        {
                            stack.Pop();
                        }
                        else if (current.Current is IEnumerator nested)
                        {
                            stack.Push(nested);
                        }
                        else
                        {
                            yield return current.Current;
                        }
                    }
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
