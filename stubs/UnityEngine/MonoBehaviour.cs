// Stand-in for Unity's MonoBehaviour, coroutines, yield instructions, AsyncOperation and their awaiters (Unity is not on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {


        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_GameObject.m_Asset || m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Player.StartRoutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Player.FindMethod(GetType(), methodName, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            Coroutine co = StartCoroutine(routine);
            if (co != null)
            {
                co.m_MethodName = methodName;
            }
            return co;
        }

        public void StopCoroutine(IEnumerator routine) { Player.StopRoutines(this, c => ReferenceEquals(c.m_Routine, routine)); }
        public void StopCoroutine(Coroutine routine) { Player.StopRoutines(this, c => ReferenceEquals(c, routine)); }
        public void StopCoroutine(string methodName) { Player.StopRoutines(this, c => c.m_MethodName == methodName); }
        public void StopAllCoroutines() { Player.StopRoutines(this, c => true); }

        // Invoke by method name, after `time` seconds of game time.
        public void Invoke(string methodName, float time) { Player.AddInvoke(this, methodName, time, -1f); }
        public void CancelInvoke() { Player.s_Invokes.RemoveAll(i => ReferenceEquals(i.Owner, this)); }
        public void CancelInvoke(string methodName) { Player.s_Invokes.RemoveAll(i => ReferenceEquals(i.Owner, this) && i.Method == methodName); }
        public bool IsInvoking() { return Player.s_Invokes.Exists(i => ReferenceEquals(i.Owner, this)); }
        public bool IsInvoking(string methodName) { return Player.s_Invokes.Exists(i => ReferenceEquals(i.Owner, this) && i.Method == methodName); }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal int m_WaitPhase;
        internal float m_Until;
        internal bool m_Done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Unity's custom yields: the coroutine waits while keepWaiting is true, checked once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_Until = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f)
                {
                    m_Until = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < m_Until;
                if (!wait)
                {
                    m_Until = -1f;
                }
                return wait;
            }
        }
    }

    // Done once its work ends: scene and resource loads call Complete().
    public class AsyncOperation : YieldInstruction
    {
        private bool m_IsDone;
        private Action<AsyncOperation> m_Completed;
        internal float m_Progress;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : m_Progress; } }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone)
                {
                    value(this);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (m_IsDone)
            {
                return;
            }
            m_IsDone = true;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            if (c != null)
            {
                try
                {
                    c(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    // `await` on Unity's yield instructions: the rest of the method runs on the player loop once the instruction is over.
    public static class YieldAwaitExtensions
    {
        public static YieldAwaiter GetAwaiter(this YieldInstruction instruction) { return new YieldAwaiter(instruction); }
        public static YieldAwaiter GetAwaiter(this CustomYieldInstruction instruction) { return new YieldAwaiter(instruction); }
    }

    public struct YieldAwaiter : INotifyCompletion
    {
        private readonly object m_Instruction;

        public YieldAwaiter(object instruction) { m_Instruction = instruction; }

        public bool IsCompleted
        {
            get
            {
                var op = m_Instruction as AsyncOperation;
                var co = m_Instruction as Coroutine;
                return (op != null && op.isDone) || (co != null && co.m_Done);
            }
        }

        public void GetResult() { }

        public void OnCompleted(Action continuation)
        {
            object instruction = m_Instruction;
            Player.RunOnMain(() =>
            {
                var started = new bool[1];
                Player.StartRoutine(null, Resume(instruction, continuation, started), null);
                started[0] = true;
            });
        }

        private static IEnumerator Resume(object instruction, Action continuation, bool[] started)
        {
            yield return instruction;
            if (started[0])
            {
                continuation();
            }
            else
            {
                Player.Post(continuation);
            }
        }
    }
}
