// Stand-in for the Unity engine (UnityEngine): yield instructions, coroutines and the player loop
// that the host steps by hand (no real waiting: one Step is one simulated frame of 1/60 s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>Stand-in hook: a coroutine that yields this waits while it answers true.</summary>
        internal virtual bool KeepWaiting => false;
    }

    public sealed class WaitForSeconds(float seconds) : YieldInstruction
    {
        internal readonly float m_Seconds = seconds;
    }

    /// <summary>As in Unity, an IEnumerator whose MoveNext answers keepWaiting: checked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>A running routine: a stack of IEnumerators (nested ones run inline) and what it waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal readonly MonoBehaviour m_Owner;
        internal bool m_Done;
        internal bool m_Advancing;
        internal Exception m_Exception;
        internal int m_ResumeFrame;
        internal double m_ResumeTime = -1;
        internal Coroutine m_WaitFor;
        internal object m_WaitOn;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal override bool KeepWaiting => !m_Done;
    }

    internal static class Scheduler
    {
        internal static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(IEnumerator routine, MonoBehaviour owner)
        {
            var co = new Coroutine(routine, owner);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>Ends the coroutine (its finally blocks run) and resumes those that waited on it.</summary>
        internal static void Stop(Coroutine co)
        {
            if (co == null || co.m_Done)
            {
                return;
            }

            co.m_Done = true;
            if (!co.m_Advancing)
            {
                DisposeStack(co);
            }

            foreach (Coroutine waiter in co.m_Waiters.ToArray())
            {
                if (!waiter.m_Done && waiter.m_WaitFor == co)
                {
                    Advance(waiter);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (ReferenceEquals(co.m_Owner, owner))
                {
                    Stop(co);
                }
            }
        }

        private static void DisposeStack(Coroutine co)
        {
            while (co.m_Stack.Count > 0)
            {
                try
                {
                    (co.m_Stack.Pop() as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                }
            }
        }

        /// <summary>Runs the coroutine until it waits on something or ends.</summary>
        internal static void Advance(Coroutine co)
        {
            (co.m_WaitFor, co.m_WaitOn, co.m_ResumeTime) = (null, null, -1);
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                co.m_Advancing = true;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    co.m_Advancing = false;
                    co.m_Exception = e;
                    Debug.LogException(e, co.m_Owner);
                    Stop(co);
                    return;
                }

                co.m_Advancing = false;
                if (co.m_Done)
                {
                    DisposeStack(co);
                }
                else if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Stop(co);
                    }
                }
                else if (Wait(co, top.Current))
                {
                    return;
                }
            }
        }

        /// <summary>Records what the yielded value waits on; false when the coroutine goes on at once.</summary>
        private static bool Wait(Coroutine co, object yielded)
        {
            switch (yielded)
            {
                case IEnumerator nested:
                    co.m_Stack.Push(nested);
                    return false;
                case Coroutine other when !other.m_Done:
                    co.m_WaitFor = other;
                    other.m_Waiters.Add(co);
                    return true;
                case Coroutine:
                    return false;
                case WaitForSeconds seconds:
                    co.m_ResumeTime = Time.s_Time + seconds.m_Seconds;
                    return true;
            }

            bool? waiting = yielded == null ? null : StillWaiting(yielded);
            if (waiting == null)
            {
                co.m_ResumeFrame = PlayerLoop.Frame + 1;
                return true;
            }

            co.m_WaitOn = waiting.Value ? yielded : null;
            return waiting.Value;
        }

        /// <summary>A YieldInstruction's hook, else a public bool IsDone or keepWaiting, read by reflection; null if none.</summary>
        private static bool? StillWaiting(object yielded)
        {
            if (yielded is YieldInstruction instruction)
            {
                return instruction.KeepWaiting;
            }

            Type type = yielded.GetType();
            if (type.GetProperty("IsDone", BindingFlags.Instance | BindingFlags.Public)?.GetValue(yielded) is bool done)
            {
                return !done;
            }

            return type.GetProperty("keepWaiting", BindingFlags.Instance | BindingFlags.Public)?.GetValue(yielded) as bool?;
        }

        private static bool Ready(Coroutine co) =>
            co.m_WaitFor != null ? co.m_WaitFor.m_Done
            : co.m_ResumeTime >= 0 ? Time.s_Time + 1e-6 >= co.m_ResumeTime
            : co.m_WaitOn != null ? StillWaiting(co.m_WaitOn) != true
            : PlayerLoop.Frame >= co.m_ResumeFrame;

        private static bool OwnerGone(Coroutine co) => co.m_Owner is not null && !(Object.IsAlive(co.m_Owner) && co.m_Owner.m_GameObject.IsRunning);

        internal static void Tick()
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (!co.m_Done && OwnerGone(co))
                {
                    Stop(co);
                }
                else if (!co.m_Done && Ready(co))
                {
                    Advance(co);
                }
            }

            s_Running.RemoveAll(co => co.m_Done);
        }
    }

    /// <summary>The host drives the engine through this: one Step is one frame.</summary>
    public static class PlayerLoop
    {
        private static readonly List<MonoBehaviour> s_PendingStarts = new List<MonoBehaviour>();

        public static int Frame { get; private set; }

        /// <summary>Raised once per Step, after the clock advanced (DOTween updates hook here).</summary>
        public static event Action onFrame;

        public static int RunningCoroutines => Scheduler.s_Running.FindAll(co => !co.m_Done).Count;

        internal static void QueueStart(MonoBehaviour behaviour) => s_PendingStarts.Add(behaviour);

        /// <summary>One frame: clock, pending Start()s, onFrame, Update()s, then every coroutine whose wait is over.</summary>
        public static void Step()
        {
            Frame++;
            Time.Advance();
            while (s_PendingStarts.Count > 0)
            {
                MonoBehaviour behaviour = s_PendingStarts[0];
                s_PendingStarts.RemoveAt(0);
                if (Object.IsAlive(behaviour) && !behaviour.m_Started && behaviour.m_OnEnableCalled)
                {
                    behaviour.m_Started = true;
                    if (Messages.Send(behaviour, "Start") is IEnumerator routine)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }

            try
            {
                onFrame?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            foreach (Component c in Lifecycle.LiveComponents())
            {
                if (c is MonoBehaviour behaviour && behaviour.m_Started && behaviour.isActiveAndEnabled && Messages.Find(c.GetType(), "Update") != null)
                {
                    Messages.Send(behaviour, "Update");
                }
            }

            Scheduler.Tick();
        }

        /// <summary>
        /// Starts the routine as a coroutine (it runs at once to its first wait), then steps until it ends.
        /// False if maxFrames passed first. An exception inside the routine is logged, then rethrown here.
        /// </summary>
        public static bool Run(IEnumerator routine, int maxFrames = 1000000)
        {
            Coroutine co = Scheduler.Start(routine, null);
            for (int i = 0; !co.m_Done && i < maxFrames; i++)
            {
                Step();
            }

            if (co.m_Exception != null)
            {
                ExceptionDispatchInfo.Capture(co.m_Exception).Throw();
            }

            return co.m_Done;
        }

        /// <summary>Steps until no coroutine is running (and no Start() is pending).</summary>
        public static void RunUntilIdle(int maxFrames = 1000000)
        {
            for (int i = 0; (RunningCoroutines > 0 || s_PendingStarts.Count > 0) && i < maxFrames; i++)
            {
                Step();
            }
        }

        /// <summary>Calls OnGUI on every enabled behaviour of the live, active objects; see GUIRecorder.</summary>
        public static void DrawGUI()
        {
            GUIRecorder.BeginPass();
            foreach (Component c in Lifecycle.LiveComponents())
            {
                if (c is MonoBehaviour behaviour && behaviour.isActiveAndEnabled)
                {
                    Messages.Send(behaviour, "OnGUI");
                }
            }

            GUIRecorder.EndPass();
        }

        /// <summary>For tests: stops every coroutine and tween, destroys the live scene, clock and Random back to 0.</summary>
        public static void Reset()
        {
            new List<Coroutine>(Scheduler.s_Running).ForEach(Scheduler.Stop);
            DG.Tweening.DOTween.KillAllInternal();
            foreach (GameObject root in GameObject.s_Roots.ToArray())
            {
                Object.Destroy(root);
            }

            new List<Coroutine>(Scheduler.s_Running).ForEach(Scheduler.Stop);
            Scheduler.s_Running.Clear();
            GameObject.s_Roots.Clear();
            s_PendingStarts.Clear();
            DG.Tweening.DOTween.KillAllInternal();
            Frame = 0;
            Time.ResetClock();
            Random.InitState(0);
            GUIRecorder.Clear();
        }
    }
}
