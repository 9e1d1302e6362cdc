// Part of the Unity engine stand-in: the host loop (Host, Time, SceneManager), message dispatch, coroutines and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    // The stand-in's own API: what Unity's player loop would do, driven by the example and the tests.
    public static class Host
    {
        internal enum WaitKind { NextFrame, Seconds, FixedUpdate }

        private static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        internal static readonly List<Collider> s_Colliders = new List<Collider>();
        private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static string s_PendingScene;
        private static bool s_InFrame;
        private static int s_EventDepth;
        private static long s_FixedStamp;
        private static bool s_NeedsCompact;

        /// <summary>Exceptions caught from messages, coroutines, UI events and tween callbacks.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void RegisterScene(string name, Action build)
        {
            if (name == null || build == null) throw new ArgumentNullException(name == null ? "name" : "build");
            s_Scenes[name] = build;
        }

        public static void Frame(float dt = 1f / 60f)
        {
            if (s_InFrame) throw new InvalidOperationException("Host.Frame called inside a frame");
            s_InFrame = true;
            try
            {
                Time.s_FrameCount++;
                Time.s_DeltaTime = dt * Time.timeScale;
                Time.s_Time += Time.s_DeltaTime;

                double fdt = Time.fixedDeltaTime;
                // There is no cap on catch-up here, unlike Unity, whose Time.maximumDeltaTime
                // limits it. A 1 s frame runs 50 fixed steps at 0.02 s, and deltaTime is not
                // capped either.
                while (fdt > 0 && Time.s_FixedTime + fdt <= Time.s_Time + 1e-7)
                {
                    Time.s_FixedTime += fdt;
                    Time.s_InFixed = true;
                    try
                    {
                        RunStarts();
                        RunPhase(2);
                        PhysicsWorld.Step((float)fdt);
                        ResumeStamped(WaitKind.FixedUpdate, ref s_FixedStamp);
                    }
                    finally
                    {
                        Time.s_InFixed = false;
                    }
                }

                RunStarts();
                RunPhase(1);
                RunCoroutines();
                RunStarts();
                RunPhase(3);

                ProcessDestroys();
                if (s_PendingScene != null)
                {
                    string scene = s_PendingScene;
                    s_PendingScene = null;
                    DoLoadScene(scene);
                }
            }
            finally
            {
                s_InFrame = false;
            }
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / dt - 1e-6);
            for (int i = 0; i < frames; i++) Frame(dt);
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds, float dt = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(maxSeconds / dt - 1e-6);
            for (int i = 0; i < frames; i++)
            {
                Frame(dt);
                if (done()) return true;
            }
            return false;
        }

        public static void Reset()
        {
            if (s_InFrame) throw new InvalidOperationException("Host.Reset called inside a frame");
            foreach (GameObject go in s_Objects) MarkDestroyed(go);
            PrefabLoader.DestroyCache();
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Bodies.Clear();
            s_Colliders.Clear();
            s_PendingStart.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_PendingScene = null;
            s_NeedsCompact = false;
            PhysicsWorld.Reset();
            Time.ResetClock();
            Errors.Clear();
        }

        public static bool Click(Button b)
        {
            if (!Object.Alive(b) || !b.interactable || !b.gameObject.activeInHierarchy) return false;
            RunEvent(() => b.onClick.Invoke());
            return true;
        }

        public static void PointerDown(GameObject go)
        {
            SendPointer<IPointerDownHandler>(go, h => h.OnPointerDown(new PointerEventData(null)));
        }

        public static void PointerUp(GameObject go)
        {
            SendPointer<IPointerUpHandler>(go, h => h.OnPointerUp(new PointerEventData(null)));
        }

        private static void SendPointer<T>(GameObject go, Action<T> send) where T : class
        {
            if (!Object.Alive(go)) return;
            RunEvent(() =>
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    T h = c as T;
                    if (h == null || c.m_Destroyed) continue;
                    try { send(h); }
                    catch (Exception e) { ReportException(e); }
                }
            });
        }

        // Input handlers run to their end before a scene they load replaces the objects (outside a
        // frame the load then happens when the handler returns; inside a frame at its end).
        private static void RunEvent(Action handler)
        {
            s_EventDepth++;
            try
            {
                handler();
            }
            finally
            {
                s_EventDepth--;
            }
            if (s_EventDepth == 0 && !s_InFrame && s_PendingScene != null)
            {
                string scene = s_PendingScene;
                s_PendingScene = null;
                DoLoadScene(scene);
            }
        }

        /// <summary>Logs the exception and records it in Errors (what Unity does with exceptions in scripts).</summary>
        public static void ReportException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Errors.Add(e);
            Debug.LogException(e);
        }

        // ---------- registry ----------

        internal static void RegisterNewGameObject(GameObject go)
        {
            go.m_Live = true;
            s_Objects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) { s_Behaviours.Add(mb); return; }
            Rigidbody rb = c as Rigidbody;
            if (rb != null) { s_Bodies.Add(rb); return; }
            Collider col = c as Collider;
            if (col != null) s_Colliders.Add(col);
        }

        // Makes a built (not yet live) hierarchy live and wakes what is active, as Instantiate does.
        internal static void MakeLive(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            CollectTree(root, all);
            foreach (GameObject go in all)
            {
                RegisterNewGameObject(go);
                foreach (Component c in go.m_Components) RegisterComponent(c);
            }
            if (root.activeInHierarchy) OnActivated(root);
        }

        private static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform ch in go.transform.m_Children) CollectTree(ch.gameObject, all);
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            for (int i = 0; i < s_Objects.Count; i++)
            {
                GameObject go = s_Objects[i];
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) { yield return go; continue; }
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---------- awake / activation ----------

        internal static void AwakeComponent(Component c)
        {
            if (c.m_Awoken || c.m_Destroyed) return;
            c.m_Awoken = true;
            try { c.OnInternalAwake(); }
            catch (Exception e) { ReportException(e); }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            s_PendingStart.Add(mb);
            MethodInfo m = Messages.Get(mb.GetType()).Awake;
            if (m != null) Invoke(mb, m, null);
        }

        internal static void OnActivated(GameObject go)
        {
            if (go.m_Destroyed || !go.m_Live || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!c.m_Awoken && !c.m_Destroyed && c.m_GameObject == go) AwakeComponent(c);
            }
            foreach (Transform ch in go.transform.m_Children.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (ch.m_Parent == go.transform) OnActivated(ch.gameObject);
            }
        }

        internal static void OnDeactivated(GameObject go)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Done) continue;
                MonoBehaviour o = co.m_Owner;
                if (o.m_Destroyed || o.m_GameObject == null || !o.m_GameObject.activeInHierarchy) co.m_Done = true;
            }
        }

        // ---------- phases ----------

        private static void RunStarts()
        {
            bool any = true;
            while (any && s_PendingStart.Count > 0)
            {
                any = false;
                MonoBehaviour[] list = s_PendingStart.ToArray();
                Array.Sort(list, (a, b) => a.InstanceId.CompareTo(b.InstanceId));
                foreach (MonoBehaviour mb in list)
                {
                    if (mb.m_Destroyed || mb.m_Started) { s_PendingStart.Remove(mb); continue; }
                    if (!mb.enabled || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) continue;
                    s_PendingStart.Remove(mb);
                    mb.m_Started = true;
                    any = true;
                    MethodInfo m = Messages.Get(mb.GetType()).Start;
                    if (m != null) Invoke(mb, m, null);
                }
            }
        }

        // phase 1 Update, 2 FixedUpdate, 3 LateUpdate
        private static void RunPhase(int phase)
        {
            MonoBehaviour[] list = s_Behaviours.ToArray();
            foreach (MonoBehaviour mb in list)
            {
                if (mb.m_Destroyed || !mb.m_Started || !mb.enabled || !mb.m_GameObject.activeInHierarchy) continue;
                Messages.Set set = Messages.Get(mb.GetType());
                MethodInfo m = phase == 1 ? set.Update : phase == 2 ? set.FixedUpdate : set.LateUpdate;
                if (m != null) Invoke(mb, m, null);
            }
        }

        private static readonly object[] s_NoArgs = new object[0];

        internal static object Invoke(MonoBehaviour target, MethodInfo m, object arg)
        {
            try
            {
                object[] args = Messages.ArgCount(m) == 0 ? s_NoArgs : new object[] { arg };
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                ReportException(e);
                return null;
            }
        }

        // Sends a physics message to every MonoBehaviour of the GameObject (enabled or not), active objects only.
        internal static void SendPhysicsMessage(GameObject go, int kind, object arg)
        {
            if (!Object.Alive(go) || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                MethodInfo m = Messages.Get(mb.GetType()).Physics[kind];
                if (m != null) Invoke(mb, m, arg);
                if (!go.activeInHierarchy || go.m_Destroyed) return;
            }
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Routine = routine;
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static bool OwnerRunning(Coroutine co)
        {
            MonoBehaviour o = co.m_Owner;
            return !o.m_Destroyed && o.m_GameObject != null && !o.m_GameObject.m_Destroyed && o.m_GameObject.activeInHierarchy;
        }

        private static void Advance(Coroutine co)
        {
            if (co.m_Done) return;
            if (!OwnerRunning(co)) { co.m_Done = true; return; }
            IEnumerator top = co.m_Routine;
            bool moved;
            try
            {
                moved = top.MoveNext();
            }
            catch (Exception e)
            {
                ReportException(e);
                co.m_Done = true;
                return;
            }
            if (co.m_Done) return;
            if (!moved) { co.m_Done = true; return; }
            object y = top.Current;
            co.m_SuspendFrame = Time.frameCount;
            if (y is WaitForSeconds)
            {
                co.m_Wait = WaitKind.Seconds;
                co.m_ResumeTime = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
            }
            else if (y is WaitForFixedUpdate)
            {
                co.m_Wait = WaitKind.FixedUpdate;
                co.m_Stamp = s_FixedStamp;
            }
            else
            {
                // Any other yield, including a nested IEnumerator, a Coroutine or
                // WaitForEndOfFrame, resumes next frame here. Unity instead waits for the nested
                // routine or for the end of the frame.
                co.m_Wait = WaitKind.NextFrame;
            }
        }

        private static void RunCoroutines()
        {
            Coroutine[] list = s_Coroutines.ToArray();
            foreach (Coroutine co in list)
            {
                if (co.m_Done) continue;
                if (!OwnerRunning(co)) { co.m_Done = true; continue; }
                bool ready;
                switch (co.m_Wait)
                {
                    case WaitKind.NextFrame: ready = Time.frameCount > co.m_SuspendFrame; break;
                    case WaitKind.Seconds: ready = Time.frameCount > co.m_SuspendFrame && Time.s_Time + 1e-6 >= co.m_ResumeTime; break;
                    default: ready = false; break;
                }
                if (ready) Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        private static void ResumeStamped(WaitKind kind, ref long stamp)
        {
            long now = stamp;
            stamp++;
            Coroutine[] list = s_Coroutines.ToArray();
            foreach (Coroutine co in list)
            {
                if (co.m_Done || co.m_Wait != kind || co.m_Stamp > now) continue;
                Advance(co);
            }
        }

        // ---------- destruction ----------

        internal static void QueueDestroy(Object obj)
        {
            if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
        }

        private static void ProcessDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] list = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            Compact();
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                Transform p = go.transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                MarkDestroyed(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform) { Debug.LogError("Destroying the Transform of '" + c.name + "' is not allowed; destroy the GameObject."); return; }
                if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
                MarkComponentDestroyed(c);
                return;
            }
            obj.m_Destroyed = true;
        }

        internal static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components) MarkComponentDestroyed(c);
            foreach (Transform ch in go.transform.m_Children) MarkDestroyed(ch.gameObject);
            if (go.m_Live) s_NeedsCompact = true;
        }

        private static void MarkComponentDestroyed(Component c)
        {
            c.m_Destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                foreach (Coroutine co in s_Coroutines)
                    if (co.m_Owner == mb) co.m_Done = true;
                MethodInfo onDestroy = Messages.Get(mb.GetType()).OnDestroy;
                if (onDestroy != null && mb.m_Awoken) Invoke(mb, onDestroy, null);
            }
            s_NeedsCompact = true;
        }

        private static void Compact()
        {
            if (!s_NeedsCompact) return;
            s_NeedsCompact = false;
            s_Objects.RemoveAll(o => o.m_Destroyed);
            s_Behaviours.RemoveAll(o => o.m_Destroyed);
            s_Bodies.RemoveAll(o => o.m_Destroyed);
            s_Colliders.RemoveAll(o => o.m_Destroyed);
            s_PendingStart.RemoveAll(o => o.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---------- scenes ----------

        internal static void RequestSceneLoad(string name)
        {
            if (name == null || !s_Scenes.ContainsKey(name))
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded: no builder registered with Host.RegisterScene.");
            // Outside a frame or input handler the scene is replaced at once, unlike Unity, where
            // LoadScene takes effect on the next frame.
            if (s_InFrame || s_EventDepth > 0) s_PendingScene = name;
            else DoLoadScene(name);
        }

        private static void DoLoadScene(string name)
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || go.transform.m_Parent != null || go.m_DontDestroyOnLoad) continue;
                DestroyNow(go);
            }
            s_PendingDestroy.RemoveAll(o => !Object.Alive(o));
            Compact();
            s_Scenes[name]();
        }
    }

    // Per-type cache of the message methods (public or private, on the type and its bases).
    internal static class Messages
    {
        internal sealed class Set
        {
            public MethodInfo Awake, Start, Update, FixedUpdate, LateUpdate, OnDestroy;
            // 0 OnTriggerEnter, 1 OnTriggerStay, 2 OnTriggerExit, 3 OnCollisionEnter, 4 OnCollisionStay, 5 OnCollisionExit
            public MethodInfo[] Physics = new MethodInfo[6];
        }

        private static readonly Dictionary<Type, Set> s_Cache = new Dictionary<Type, Set>();
        private static readonly Dictionary<MethodInfo, int> s_ArgCount = new Dictionary<MethodInfo, int>();

        internal static int ArgCount(MethodInfo m)
        {
            int n;
            if (!s_ArgCount.TryGetValue(m, out n)) s_ArgCount[m] = n = m.GetParameters().Length;
            return n;
        }

        internal const int TriggerEnter = 0, TriggerStay = 1, TriggerExit = 2, CollisionEnter = 3, CollisionStay = 4, CollisionExit = 5;

        internal static Set Get(Type t)
        {
            Set s;
            if (s_Cache.TryGetValue(t, out s)) return s;
            s = new Set();
            s.Awake = Find(t, "Awake", null);
            s.Start = Find(t, "Start", null);
            s.Update = Find(t, "Update", null);
            s.FixedUpdate = Find(t, "FixedUpdate", null);
            s.LateUpdate = Find(t, "LateUpdate", null);
            s.OnDestroy = Find(t, "OnDestroy", null);
            s.Physics[0] = Find(t, "OnTriggerEnter", typeof(Collider));
            s.Physics[1] = Find(t, "OnTriggerStay", typeof(Collider));
            s.Physics[2] = Find(t, "OnTriggerExit", typeof(Collider));
            s.Physics[3] = Find(t, "OnCollisionEnter", typeof(Collision));
            s.Physics[4] = Find(t, "OnCollisionStay", typeof(Collision));
            s.Physics[5] = Find(t, "OnCollisionExit", typeof(Collision));
            s_Cache[t] = s;
            return s;
        }

        private static MethodInfo Find(Type t, string name, Type argType)
        {
            for (Type cur = t; cur != null && cur != typeof(MonoBehaviour); cur = cur.BaseType)
            {
                MethodInfo noArg = null;
                foreach (MethodInfo m in cur.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (argType != null && ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType)) return m;
                    if (ps.Length == 0) noArg = m;
                }
                if (noArg != null) return noArg;
            }
            return null;
        }
    }

    public static class Time
    {
        internal static double s_Time, s_FixedTime;
        internal static float s_DeltaTime;
        internal static bool s_InFixed;
        internal static int s_FrameCount;
        private static float s_FixedDeltaTime = 0.02f;
        private static float s_TimeScale = 1f;

        public static float deltaTime { get { return s_InFixed ? s_FixedDeltaTime : s_DeltaTime; } }
        /// <summary>
        /// There is no setter here, unlike Unity, where fixedDeltaTime can be assigned.
        /// </summary>
        public static float fixedDeltaTime { get { return s_FixedDeltaTime; } }
        public static float time { get { return (float)(s_InFixed ? s_FixedTime : s_Time); } }
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = Math.Max(0f, value); } }
        public static int frameCount { get { return s_FrameCount; } }

        internal static void ResetClock()
        {
            s_Time = s_FixedTime = 0;
            s_DeltaTime = 0f;
            s_InFixed = false;
            s_FrameCount = 0;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Host.RequestSceneLoad(sceneName);
        }
    }
}
