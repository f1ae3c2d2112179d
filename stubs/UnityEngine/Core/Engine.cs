// Stand-in for the Unity engine's player loop (the stand-in's own type, not Unity API): the object
// registry, MonoBehaviour messages called by name, coroutines, Invoke, deferred Destroy and the frame
// loop that the start and the tests drive with Step().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        private static readonly List<Object> s_assets = new List<Object>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        private class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        // Seconds that one frame advances Time by.
        public static float FrameTime = 0.02f;

        public static bool QuitRequested { get; private set; }

        // Called at the end of every frame (the input stand-in clears its per-frame state here).
        public static event Action FrameEnded;

        public static void RequestQuit()
        {
            QuitRequested = true;
        }

        // Destroys every object and resets time: a fresh engine, for tests.
        public static void Reset()
        {
            foreach (var go in s_gameObjects.ToArray())
            {
                if (go.transform.parent == null)
                    DestroyNow(go);
            }
            foreach (var a in s_assets.ToArray())
                DestroyNow(a);
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_assets.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_invokes.Clear();
            UnityEngine.AI.NavMesh.RemoveAllNavMeshData(); // the scene's baked navigation goes with it
            Physics.ResetTriggers();
            QuitRequested = false;
            Input.ResetInputAxes();
            Time.time = Time.unscaledTime = Time.fixedTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0f;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; ++i)
                Step();
        }

        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.realtimeSinceStartup += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;

            var behaviours = s_behaviours.ToArray();
            foreach (var b in behaviours)
            {
                if (!b.m_started && b.m_live && b.isActiveAndEnabled)
                    CallStart(b);
            }

            float dt = Time.deltaTime;
            Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
            // Each Step runs exactly one FixedUpdate and one trigger pass, and advances fixedTime
            // by fixedDeltaTime times timeScale, whatever FrameTime is. Unity runs as many fixed
            // steps as the elapsed time needs, which can be none or several in one frame. With
            // FrameTime 0.02 and a fixedDeltaTime of 0.01, Unity would run two fixed steps per
            // frame, where this stub runs one.
            if (Time.timeScale > 0f)
            {
                Time.fixedTime += Time.deltaTime;
                Broadcast(behaviours, "FixedUpdate");
                Physics.SimulateTriggers();
            }
            Time.deltaTime = dt;

            Broadcast(behaviours, "Update");
            RunInvokes();
            RunCoroutines(false);
            Broadcast(behaviours, "LateUpdate");
            RunCoroutines(true);
            RunDestroyQueue();
            var ended = FrameEnded;
            if (ended != null)
                ended();
        }

        private static void Broadcast(Behaviour[] behaviours, string message)
        {
            foreach (var b in behaviours)
            {
                if (b.m_destroyed || !b.m_live || !b.isActiveAndEnabled)
                    continue;
                if (!b.m_started)
                    CallStart(b);
                if (b.m_live && b.isActiveAndEnabled)
                    InvokeMessage(b, message, null);
            }
        }

        private static void CallStart(Behaviour b)
        {
            b.m_started = true;
            var result = InvokeByName(b, "Start", null);
            var routine = result as IEnumerator;
            if (routine != null && b is MonoBehaviour)
                StartCoroutine((MonoBehaviour)b, routine, "Start");
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            s_gameObjects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            var b = c as Behaviour;
            if (b != null)
                s_behaviours.Add(b);
        }

        internal static void RegisterAsset(Object o)
        {
            s_assets.Add(o);
        }

        // Driver: an asset as the engine loads one that the editor saved: its serialized values (set by `saved`) are
        // in place before its Awake and OnEnable run.
        public static T LoadAsset<T>(Action<T> saved) where T : ScriptableObject
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            Cloner.InitializeSerializedFields(asset);
            saved(asset);
            RegisterAsset(asset);
            InvokeMessage(asset, "Awake", null);
            InvokeMessage(asset, "OnEnable", null);
            return asset;
        }

        public static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (var go in s_gameObjects.ToArray())
            {
                if (!go.m_destroyed)
                    yield return go;
            }
        }

        // Every live object of a type: components (of active GameObjects unless includeInactive),
        // GameObjects and ScriptableObjects.
        public static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (var go in LiveGameObjects())
                {
                    if (includeInactive || go.activeInHierarchy)
                        yield return go;
                }
                yield break;
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (var go in LiveGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy)
                        continue;
                    foreach (var c in go.m_components.ToArray())
                    {
                        if (!c.m_destroyed && type.IsInstanceOfType(c))
                            yield return c;
                    }
                }
            }
            if (!typeof(Component).IsAssignableFrom(type))
            {
                foreach (var a in s_assets.ToArray())
                {
                    if (!a.m_destroyed && type.IsInstanceOfType(a))
                        yield return a;
                }
            }
        }

        // ---- activation ----

        internal static void PropagateActivation(GameObject go, bool active)
        {
            if (active)
            {
                if (!go.activeInHierarchy)
                    return;
                foreach (var c in go.m_components.ToArray())
                {
                    if (!go.activeInHierarchy)
                        return;
                    ActivateComponent(c);
                }
                foreach (var child in go.transform.m_children.ToArray())
                {
                    if (child.m_gameObject.m_activeSelf)
                        PropagateActivation(child.m_gameObject, true);
                }
            }
            else
            {
                foreach (var c in go.m_components.ToArray())
                {
                    var b = c as Behaviour;
                    if (b != null && b.m_live)
                        DisableBehaviour(b);
                    var mb = c as MonoBehaviour;
                    if (mb != null)
                        StopCoroutines(mb, r => true);
                }
                foreach (var child in go.transform.m_children.ToArray())
                {
                    if (child.m_gameObject.m_activeSelf)
                        PropagateActivation(child.m_gameObject, false);
                }
            }
        }

        internal static void ActivateComponent(Component c)
        {
            var b = c as Behaviour;
            if (b == null || b.m_destroyed)
                return;
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                InvokeMessage(b, "Awake", null);
            }
            if (b.m_enabled && !b.m_live && !b.m_destroyed && b.m_gameObject.activeInHierarchy)
                EnableBehaviour(b);
        }

        internal static void EnableBehaviour(Behaviour b)
        {
            b.m_live = true;
            InvokeMessage(b, "OnEnable", null);
        }

        internal static void DisableBehaviour(Behaviour b)
        {
            b.m_live = false;
            InvokeMessage(b, "OnDisable", null);
        }

        // ---- messages ----

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = new KeyValuePair<Type, string>(type, name + "/" + argCount);
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found))
                return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsAbstract && !m.ContainsGenericParameters)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_methods[key] = found;
            return found;
        }

        // Calls a message by name (with no argument, or with one when the method takes one); logs exceptions
        // as the engine does. Returns whether a method was found.
        public static bool InvokeMessage(object target, string name, object arg)
        {
            var type = target.GetType();
            var m = FindMethod(type, name, 0);
            object[] args = null;
            if (arg != null)
            {
                var m1 = FindMethod(type, name, 1);
                if (m1 != null)
                {
                    m = m1;
                    args = new[] { arg };
                }
            }
            if (m == null)
                return false;
            try
            {
                var result = m.Invoke(target, args);
                var routine = result as IEnumerator;
                // Every message except Start that returns an IEnumerator is started as a coroutine
                // here, including Awake, OnEnable and Update. Unity does not run those messages as
                // coroutines.
                if (routine != null && target is MonoBehaviour && name != "Start")
                    StartCoroutine((MonoBehaviour)target, routine, name);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        internal static object InvokeByName(object target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name, arg == null ? 0 : 1) ?? FindMethod(target.GetType(), name, 1);
            // A method that is not found gives null here with nothing logged. Unity's Invoke logs
            // an error when it cannot find the named method.
            if (m == null)
                return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_owner == (object)owner && match(c))
                    Finish(c);
            }
        }

        private static void Finish(Coroutine c)
        {
            c.m_done = true;
            s_coroutines.Remove(c);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_done)
                    continue;
                if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if ((c.m_waitingOn is WaitForEndOfFrame) != endOfFrame)
                    continue;
                if (IsReady(c))
                    Advance(c);
            }
        }

        private static bool IsReady(Coroutine c)
        {
            var w = c.m_waitingOn;
            if (w is WaitForEndOfFrame)
                return true;
            if (Time.frameCount <= c.m_waitFrame)
                return false;
            if (w is WaitForSeconds)
                return Time.time + 1e-4f >= c.m_resumeTime;
            var other = w as Coroutine;
            if (other != null)
                return other.m_done;
            var op = w as AsyncOperation;
            if (op != null)
                return op.isDone;
            // WaitForFixedUpdate, and any other yielded object not handled above, resumes in the
            // next frame's pass after Update. Unity resumes WaitForFixedUpdate right after the
            // fixed step.
            return true;
        }

        private static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                if (c.m_stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                var top = c.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_done)
                    return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    continue;
                }
                var current = top.Current;
                c.m_waitingOn = current;
                c.m_waitFrame = Time.frameCount;
                var nested = current as IEnumerator;
                if (nested != null)
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                var wait = current as WaitForSeconds;
                if (wait != null)
                    c.m_resumeTime = Time.time + wait.m_seconds;
                var other = current as Coroutine;
                if (other != null && other.m_done)
                    continue;
                var op = current as AsyncOperation;
                if (op != null && op.isDone)
                    continue;
                return;
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (var e in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(e))
                    continue;
                if (e.Owner.m_destroyed)
                {
                    s_invokes.Remove(e);
                    continue;
                }
                if (Time.time + 1e-4f < e.Time)
                    continue;
                if (e.Repeat > 0f)
                    e.Time += e.Repeat;
                else
                    s_invokes.Remove(e);
                if (e.Owner.isActiveAndEnabled || e.Repeat <= 0f)
                    InvokeByName(e.Owner, e.Method, null);
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj.m_destroyScheduled)
                return;
            if (delay <= 0f)
                obj.m_destroyScheduled = true;
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDestroyQueue()
        {
            var due = s_destroyQueue.FindAll(p => p.Value <= Time.time + 1e-4f);
            s_destroyQueue.RemoveAll(p => p.Value <= Time.time + 1e-4f);
            foreach (var p in due)
                DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed)
                return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var child in go.transform.m_children.ToArray())
                    DestroyNow(child.m_gameObject);
                foreach (var c in go.m_components.ToArray())
                    DestroyComponent(c);
                if (go.transform.m_parent != null)
                    go.transform.m_parent.m_children.Remove(go.transform);
                go.transform.m_parent = null;
                go.m_destroyed = true;
                go.transform.m_destroyed = true;
                s_gameObjects.Remove(go);
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                // Destroying a Transform returns silently in this stub. Unity refuses as well, but
                // it logs an error telling the caller to destroy the GameObject instead.
                if (comp is Transform)
                    return;
                DestroyComponent(comp);
                comp.m_gameObject.m_components.Remove(comp);
                return;
            }
            if (obj is ScriptableObject)
            {
                InvokeMessage(obj, "OnDisable", null);
                InvokeMessage(obj, "OnDestroy", null);
            }
            obj.m_destroyed = true;
            s_assets.Remove(obj);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_destroyed || c is Transform)
                return;
            var b = c as Behaviour;
            if (b != null)
            {
                if (b.m_live)
                    DisableBehaviour(b);
                if (b.m_awoken)
                    InvokeMessage(b, "OnDestroy", null);
                var mb = b as MonoBehaviour;
                if (mb != null)
                {
                    StopCoroutines(mb, r => true);
                    CancelInvokes(mb, null);
                }
                s_behaviours.Remove(b);
            }
            c.m_destroyed = true;
        }
    }
}
