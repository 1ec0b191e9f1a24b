// Engine stand-in: scripts, their coroutines and delayed calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
        [NonSerialized] internal bool live;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            Host.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Host.coroutines)
            {
                if (c.owner == this && c.routine == routine)
                    c.Stop();
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
                routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Host.coroutines)
            {
                if (c.owner == this)
                    c.Stop();
            }
        }

        /// <summary>
        /// A method name that the script does not have is silently skipped when the call falls due,
        /// unlike Unity, which logs that the method couldn't be called.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            Host.invokes.Add(new Host.DelayedCall(this, methodName, Time.time + time));
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Func<bool> waiting;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
        }

        // Runs the routine until its next yield, unless what it waits for is not over yet.
        internal void Step()
        {
            if (waiting != null)
            {
                if (!waiting())
                    return;
                waiting = null;
            }
            while (!finished)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    finished = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                        finished = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waiting = WaitFor(yielded);
                return;
            }
        }

        static Func<bool> WaitFor(object yielded)
        {
            switch (yielded)
            {
                case WaitForSeconds w:
                    float until = Time.time + w.seconds;
                    return () => Time.time >= until;
                case WaitForSecondsRealtime w:
                    float realUntil = Time.realtimeSinceStartup + w.seconds;
                    return () => Time.realtimeSinceStartup >= realUntil;
                case Coroutine c:
                    return () => c.finished;
                case AsyncOperation op:
                    return () => op.isDone;
                default:
                    int frame = Time.frameCount;
                    return () => Time.frameCount > frame;
            }
        }
    }
}
