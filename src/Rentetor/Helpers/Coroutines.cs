/*
 * Runs routines on one lazily created hidden MonoBehaviour and hands back a handle that can be
 * yielded, polled or stopped. Each handle wraps its routine, and the wrapper clears IsRunning when
 * the routine ends. Stop clears the flag and halts the wrapper. A list of handles can be gathered
 * and then waited on until none of them runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Helpers.Coroutines
{
    /// <summary>
    /// Runs routines on a hidden runner, so that they outlive the object that started them.
    /// </summary>
    public static class CoroutineHelper
    {
        static Runner _runner;

        sealed class Runner : MonoBehaviour { }

        /// <summary>
        /// The runner is made on first use and made again whenever the previous one has been
        /// destroyed, because Unity's bool test treats a destroyed component as missing.
        /// </summary>
        internal static MonoBehaviour Host => _runner ? _runner : _runner = new GameObject("Coroutines").AddComponent<Runner>();

        public static WaitForRentetorCoroutine StartCoroutine(IEnumerator routine)
        {
            var wait = new WaitForRentetorCoroutine();
            wait.Start(routine);
            return wait;
        }

        /// <summary>
        /// A null routine adds nothing to wait for.
        /// </summary>
        public static void StartAndAddRoutine(IEnumerator routine, List<WaitForRentetorCoroutine> routines)
        {
            if (routine != null)
            {
                routines.Add(StartCoroutine(routine));
            }
        }

        public static void SafeStopIfRunning(this WaitForRentetorCoroutine routine) => routine?.Stop();

        public static bool IsNullOrStopped(this WaitForRentetorCoroutine routine) => routine == null || !routine.IsRunning;

        public static IEnumerator WaitForRoutines(this List<WaitForRentetorCoroutine> routines)
        {
            // Polls once per frame. An empty list ends at once, and stopped handles count as
            // finished. Entries must not be null, since IsRunning is read directly.
            while (routines.Exists(r => r.IsRunning))
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Can be yielded: it waits until its routine ends or is stopped.
    /// </summary>
    public sealed class WaitForRentetorCoroutine : IEnumerator
    {
        Coroutine _coroutine;

        /// <summary>
        /// Starts true, so a handle reads as running from its creation until its wrapper ends or
        /// Stop is called.
        /// </summary>
        public bool IsRunning { get; private set; } = true;

        internal void Start(IEnumerator routine) => _coroutine = CoroutineHelper.Host.StartCoroutine(Run(routine));

        IEnumerator Run(IEnumerator routine)
        {
            // Yielding the routine runs it as a nested coroutine, so the flag clears only after
            // the routine completes.
            yield return routine;
            IsRunning = false;
        }

        internal void Stop()
        {
            // The guard makes a repeated Stop do nothing, and keeps Stop from reaching a wrapper
            // that has already finished.
            if (IsRunning)
            {
                IsRunning = false;
                CoroutineHelper.Host.StopCoroutine(_coroutine);
            }
        }

        object IEnumerator.Current => null;

        /// <summary>
        /// Unity keeps waiting while MoveNext returns true, so yielding the handle waits until
        /// IsRunning turns false.
        /// </summary>
        bool IEnumerator.MoveNext() => IsRunning;

        void IEnumerator.Reset() { }
    }
}
