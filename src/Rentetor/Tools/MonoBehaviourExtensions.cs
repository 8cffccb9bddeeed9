/*
 * Each call forwards its arguments unchanged to the CoroutineHelper method of the same name and
 * returns what that gives, so code without a behaviour of its own can start coroutines and wait on
 * lists of their handles.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;

namespace Rentetor.Tools
{
    /// <summary>
    /// Coroutine calls for behaviours and the assets that run like them.
    /// </summary>
    public static class MonoBehaviourExtensions
    {
        public static WaitForRentetorCoroutine StartCoroutine(IEnumerator routine) => CoroutineHelper.StartCoroutine(routine);

        public static void StartAndAddRoutine(IEnumerator routine, List<WaitForRentetorCoroutine> routines) => CoroutineHelper.StartAndAddRoutine(routine, routines);

        public static IEnumerator WaitForRoutines(List<WaitForRentetorCoroutine> routines) => CoroutineHelper.WaitForRoutines(routines);
    }
}
