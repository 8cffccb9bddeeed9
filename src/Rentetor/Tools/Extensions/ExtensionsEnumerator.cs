using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Rentetor.Tools.Extensions
{
    public static class ExtensionsEnumerator
    {
        /// <summary>
        /// Runs the routine, then the action.
        /// </summary>
        public static IEnumerator Append(this IEnumerator routine, System.Action action)
        {
            yield return routine;
            action?.Invoke();
        }

        /// <summary>
        /// Runs the routine, then the next one.
        /// </summary>
        public static IEnumerator Append(this IEnumerator routine, IEnumerator next)
        {
            yield return routine;
            yield return next;
        }

        /// <summary>
        /// Runs the routine, nested routines included, and gives the frame back on its null steps
        /// only once the time budget (seconds of real time) is spent; other yields pass through.
        /// </summary>
        public static IEnumerator ForeachTime(this IEnumerator routine, float budget)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            var watch = Stopwatch.StartNew();
            while (stack.Count > 0)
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
                else if (current.Current != null)
                {
                    yield return current.Current;
                    watch.Restart();
                }
                else if (watch.Elapsed.TotalSeconds >= budget)
                {
                    yield return null;
                    watch.Restart();
                }
            }
        }
    }
}
