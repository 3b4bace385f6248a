// Stand-in for Unity's player loop: object registry, lifecycle messages, coroutines, Invoke, Destroy, serialized references (Unity is not on this machine).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Player holds the registries the other stub classes read and write: scene objects,
    /// behaviours, coroutines, Invoke entries, pending destroys and a queue of posted callbacks.
    /// Frame advances them by one tick: time and input, scene loads, posted callbacks, Start,
    /// Update, Invokes, coroutines waiting on frames or seconds, LateUpdate, end-of-frame
    /// coroutines, then queued destroys. Lifecycle messages are found by name through cached
    /// reflection. Refresh sends Awake, OnEnable and OnDisable as a component's live and enabled
    /// state changes, and sends nothing while s_Suspend is above zero.
    /// </summary>
    internal static class Player
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Component> s_Behaviours = new List<Component>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> s_TimedDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        internal static readonly MainThreadContext s_Context = new MainThreadContext();
        internal static int s_MainThread = Thread.CurrentThread.ManagedThreadId;
        internal static bool s_MakingAsset;
        internal static int s_Suspend;

        internal const int PhaseUpdate = 1, PhaseEndOfFrame = 2;
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Rate;
        }

        internal static Scene SceneForNewObjects { get { return SceneManager.SceneForNewObjects; } }


        // The most derived method of that name (private and inherited ones too) taking no argument or `arg`.
        internal static MethodInfo FindMethod(Type type, string name, object arg)
        {
            string key = type.FullName + ":" + name + ":" + (arg == null ? "" : arg.GetType().FullName);
            lock (s_Methods)
            {
                MethodInfo found;
                if (s_Methods.TryGetValue(key, out found))
                {
                    return found;
                }
                for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
                {
                    MethodInfo none = null, one = null;
                    foreach (MethodInfo m in t.GetMethods(Declared))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition)
                        {
                            continue;
                        }
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 0)
                        {
                            none = m;
                        }
                        else if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(arg)))
                        {
                            one = m;
                        }
                    }
                    found = arg == null ? none ?? one : one ?? none;
                }
                s_Methods[key] = found;
                return found;
            }
        }

        // Calls the message method on target if it has one; exceptions are logged as Unity does. True if found.
        internal static bool SendMessageTo(object target, string name, object arg = null)
        {
            object result;
            return CallMethod(target, name, arg, out result);
        }

        internal static bool CallMethod(object target, string name, object arg, out object result)
        {
            result = null;
            MethodInfo m = FindMethod(target.GetType(), name, arg);
            if (m == null)
            {
                return false;
            }
            try
            {
                result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }
            return true;
        }

        internal static void SendToObject(GameObject go, string name)
        {
            if (s_Suspend == 0 && go.activeInHierarchy)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour && !c.m_Destroyed)
                    {
                        SendMessageTo(c, name);
                    }
                }
            }
        }

        internal static void SendToAll(string name, object arg)
        {
            foreach (Component c in s_Behaviours.ToArray())
            {
                if (!c.m_Destroyed && c.m_Awoken)
                {
                    SendMessageTo(c, name, arg);
                }
            }
        }


        // Brings a component's messages in line with its state: Awake once live, OnEnable/OnDisable as it turns on/off.
        internal static void Refresh(Component c)
        {
            if (s_Suspend > 0 || c.m_Destroyed)
            {
                return;
            }
            GameObject go = c.m_GameObject;
            bool live = !go.m_Asset && !go.m_Destroyed && go.activeInHierarchy;
            if (live && !c.m_Awoken)
            {
                c.m_Awoken = true;
                SendMessageTo(c, "Awake");
                if (c.m_Destroyed)
                {
                    return;
                }
                live = !go.m_Destroyed && go.activeInHierarchy;
            }
            var b = c as Behaviour;
            bool on = live && (b == null || b.m_Enabled);
            if (on && !c.m_EnableSent)
            {
                c.m_EnableSent = true;
                SendMessageTo(c, "OnEnable");
            }
            else if (!on && c.m_EnableSent)
            {
                c.m_EnableSent = false;
                SendMessageTo(c, "OnDisable");
            }
            if (!live && c is MonoBehaviour)
            {
                StopRoutines((MonoBehaviour)c, co => true);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (s_Suspend > 0 || go.m_Asset || go.m_Destroyed)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                Refresh(c);
            }
            foreach (Transform t in go.transform.m_Children.ToArray())
            {
                RefreshTree(t.m_GameObject);
            }
        }

        internal static Component AddComponent(GameObject go, Type type, bool live)
        {
            if (go.m_Destroyed)
            {
                throw new InvalidOperationException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.transform;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: '" + type.Name + "' is not a component type that can be added.");
                return null;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                {
                    if (t != null && go.GetComponent(t) == null)
                    {
                        AddComponent(go, t, live);
                    }
                }
            }
            Component c = Attach(go, type);
            if (live && !go.m_Asset)
            {
                FillReferences(c);
                Refresh(c);
            }
            return c;
        }

        internal static Component Attach(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (!go.m_Asset && c is Behaviour)
            {
                s_Behaviours.Add(c);
            }
            return c;
        }


        // A game component's public or [SerializeField] field of type GameObject, Transform or a built-in component
        // that is still null gets a blank child named after the field, carrying that type.
        internal static void FillReferences(Component c)
        {
            // Unity never does this. In Unity such a field stays null unless the scene or prefab
            // sets it. Here each such reference a game script leaves null gets a new child object
            // under the component's transform, and a component field also runs AddComponent on
            // that child.
            Assembly stubs = typeof(Object).Assembly;
            for (Type t = c.GetType(); t != null && t.Assembly != stubs; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    Type ft = f.FieldType;
                    bool wanted = ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract
                        && ft.Assembly == stubs && (ft.Namespace ?? "").StartsWith("UnityEngine", StringComparison.Ordinal)
                        && ft != typeof(Component) && ft != typeof(Behaviour) && ft != typeof(MonoBehaviour));
                    if (!wanted || !IsSerialized(f) || (Object)f.GetValue(c))
                    {
                        continue;
                    }
                    var child = new GameObject(f.Name, c.m_GameObject.m_Asset);
                    child.transform.m_Parent = c.transform;
                    c.transform.m_Children.Add(child.transform);
                    object value = ft == typeof(GameObject) ? child
                        : typeof(Transform).IsAssignableFrom(ft) ? child.transform
                        : (object)AddComponent(child, ft, !child.m_Asset);
                    f.SetValue(c, value);
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsLiteral
                && !f.IsDefined(typeof(NonSerializedAttribute), false);
        }


        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (GameObject o in s_Objects)
            {
                if (ReferenceEquals(o, go))
                {
                    return i;
                }
                if (!o.m_Destroyed && o.transform.m_Parent == null && o.m_Scene == go.m_Scene)
                {
                    i++;
                }
            }
            return -1;
        }


        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f)
            {
                s_TimedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            }
            else if (!s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            var c = obj as Component;
            if (go != null)
            {
                DestroyTree(go, true);
            }
            else if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (c != null)
            {
                if (c.m_EnableSent)
                {
                    c.m_EnableSent = false;
                    SendMessageTo(c, "OnDisable");
                }
                if (c.m_Awoken)
                {
                    SendMessageTo(c, "OnDestroy");
                }
                Kill(c);
                c.m_GameObject.m_Components.Remove(c);
            }
            else if (obj != null && !obj.m_Destroyed)
            {
                if (obj is ScriptableObject)
                {
                    SendMessageTo(obj, "OnDisable");
                    SendMessageTo(obj, "OnDestroy");
                }
                obj.m_Destroyed = true;
            }
        }

        // OnDisable through the tree, then OnDestroy, then everything is gone (parents before children).
        internal static void DestroyTree(GameObject root, bool messages)
        {
            if (root.m_Destroyed)
            {
                return;
            }
            var all = new List<GameObject>();
            Gather(root, all);
            if (messages)
            {
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        if (c.m_EnableSent && !c.m_Destroyed)
                        {
                            c.m_EnableSent = false;
                            SendMessageTo(c, "OnDisable");
                        }
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        if (c.m_Awoken && !c.m_Destroyed)
                        {
                            c.m_Awoken = false;
                            SendMessageTo(c, "OnDestroy");
                        }
                    }
                }
            }
            Transform parent = root.transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(root.transform);
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components)
                {
                    Kill(c);
                }
                g.m_Destroyed = true;
            }
            s_Objects.RemoveAll(o => o.m_Destroyed);
        }

        private static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform t in go.transform.m_Children.ToArray())
            {
                Gather(t.m_GameObject, all);
            }
        }

        private static void Kill(Component c)
        {
            c.m_Destroyed = true;
            c.m_EnableSent = false;
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopRoutines(mb, co => true);
                s_Invokes.RemoveAll(i => ReferenceEquals(i.Owner, mb));
            }
            s_Behaviours.Remove(c);
        }

        private static void RunDestroys()
        {
            for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_TimedDestroy[i].Value <= Time.time)
                {
                    ScheduleDestroy(s_TimedDestroy[i].Key, 0f);
                    s_TimedDestroy.RemoveAt(i);
                }
            }
            for (int guard = 0; s_PendingDestroy.Count > 0 && guard < 100; guard++)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    if (o)
                    {
                        DestroyNow(o);
                    }
                }
            }
        }


        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopRoutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (ReferenceEquals(co.m_Owner, owner) && which(co))
                {
                    co.m_Done = true;
                }
            }
        }

        // Runs the coroutine to its next wait; a yielded IEnumerator runs nested at once.
        private static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        co.m_Done = true;
                    }
                    continue;
                }
                object y = top.Current;
                var nested = y as IEnumerator;
                if (nested != null)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                co.m_WaitPhase = s_Phase;
                var ws = y as WaitForSeconds;
                co.m_Until = ws != null ? Time.time + ws.m_Seconds : 0f;
                return;
            }
        }

        internal static int s_Phase;

        private static void ResumeRoutines(int phase)
        {
            s_Phase = phase;
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                MonoBehaviour owner = co.m_Owner;
                if (!ReferenceEquals(owner, null) && (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy))
                {
                    co.m_Done = true;
                    continue;
                }
                object w = co.m_Wait;
                bool later = Time.frameCount > co.m_WaitFrame;
                bool ready;
                if (w is WaitForEndOfFrame)
                {
                    ready = phase == PhaseEndOfFrame && (later || co.m_WaitPhase < PhaseEndOfFrame);
                }
                else if (phase != PhaseUpdate)
                {
                    ready = false;
                }
                else if (w is WaitForSeconds)
                {
                    ready = later && Time.time >= co.m_Until;
                }
                else if (w is Coroutine)
                {
                    ready = ((Coroutine)w).m_Done;
                }
                else if (w is AsyncOperation)
                {
                    ready = ((AsyncOperation)w).isDone;
                }
                else
                {
                    ready = later;
                }
                if (ready)
                {
                    co.m_Wait = null;
                    Step(co);
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }


        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            if (FindMethod(owner.GetType(), method, null) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + Math.Max(0f, time), Rate = rate });
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Time > Time.time || !s_Invokes.Contains(e))
                {
                    continue;
                }
                if (e.Owner.m_Destroyed)
                {
                    s_Invokes.Remove(e);
                    continue;
                }
                if (e.Rate > 0f)
                {
                    e.Time += e.Rate;
                }
                else
                {
                    s_Invokes.Remove(e);
                }
                SendMessageTo(e.Owner, e.Method);
            }
        }


        internal sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { s_Posted.Enqueue(() => d(state)); }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == s_MainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    s_Posted.Enqueue(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() { return this; }
        }

        internal static void Post(Action a) { s_Posted.Enqueue(a); }

        internal static void RunOnMain(Action a)
        {
            if (Thread.CurrentThread.ManagedThreadId == s_MainThread)
            {
                a();
            }
            else
            {
                Post(a);
            }
        }

        internal static void BecomeMainThread()
        {
            s_MainThread = Thread.CurrentThread.ManagedThreadId;
            if (SynchronizationContext.Current != s_Context)
            {
                SynchronizationContext.SetSynchronizationContext(s_Context);
            }
        }

        private static void RunPosted()
        {
            int n = s_Posted.Count;
            Action a;
            while (n-- > 0 && s_Posted.TryDequeue(out a))
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }


        /// <summary>
        /// Unlike Unity, no FixedUpdate or OnGUI is ever sent. Start, Update and LateUpdate are the
        /// only per-frame messages.
        /// </summary>
        internal static void Frame()
        {
            BecomeMainThread();
            Time.Advance();
            Input.BeginFrame();
            SceneManager.RunPending();
            RunPosted();
            s_Phase = PhaseUpdate;
            Component[] all = s_Behaviours.ToArray();
            foreach (Component c in all)
            {
                var b = (Behaviour)c;
                if (!c.m_Started && c.m_Awoken && !c.m_Destroyed && b.m_Enabled && c.m_GameObject.activeInHierarchy && !s_PendingDestroy.Contains(c))
                {
                    c.m_Started = true;
                    SendMessageTo(c, "Start");
                }
            }
            foreach (Component c in all)
            {
                if (c.m_Started && !c.m_Destroyed && ((Behaviour)c).m_Enabled && c.m_GameObject.activeInHierarchy)
                {
                    SendMessageTo(c, "Update");
                }
            }
            RunInvokes();
            ResumeRoutines(PhaseUpdate);
            foreach (Component c in s_Behaviours.ToArray())
            {
                if (c.m_Started && !c.m_Destroyed && ((Behaviour)c).m_Enabled && c.m_GameObject.activeInHierarchy)
                {
                    SendMessageTo(c, "LateUpdate");
                }
            }
            ResumeRoutines(PhaseEndOfFrame);
            RunDestroys();
            s_Phase = 0;
        }

        // Tests: every object gone (no messages), every queue empty.
        internal static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                {
                    DestroyTree(go, false);
                }
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroy.Clear();
            s_TimedDestroy.Clear();
            Action ignored;
            while (s_Posted.TryDequeue(out ignored))
            {
            }
            s_Suspend = 0;
            s_MakingAsset = false;
        }
    }
}
