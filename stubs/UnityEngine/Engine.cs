// Stand-in for the Unity engine: the player's side (stand-in-only API) - frame loop, messages, destroys, host input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, double time)> pendingDestroys = new List<(Object, double)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly FrameContext context = new FrameContext();
        internal static string pendingScene;
        internal static bool quitRequested;
        // The thread that runs the frames: Unity's main thread.
        internal static Thread mainThread;
        static int frame;
        static float fixedLag;

        // Scene names by build index, for SceneManager.LoadScene(int).
        public static readonly List<string> SceneNames = new List<string>();
        // Every line Debug wrote.
        public static readonly List<string> Log = new List<string>();
        // The texts OnGUI showed this frame (GUILayout.Label, window titles).
        public static readonly List<string> GuiTexts = new List<string>();
        public static bool HasQuit { get; private set; }

        public static void SetKey(KeyCode key, bool down)
        {
            if (!down)
                keys.Remove(key);
            else if (keys.Add(key))
                keysDown.Add(key);
        }

        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        // Takes go and its hierarchy out of the scene: an asset for Instantiate, getting no messages.
        public static GameObject MakePrefab(GameObject go)
        {
            go.isPrefab = true;
            Refresh(go);
            return go;
        }

        public static void RegisterResource(string path, Object asset) => resources[path] = asset;

        // Runs frames until Application.Quit, keeping to real time; beforeFrame runs ahead of each.
        public static void Run(float deltaTime = 0.02f, Action beforeFrame = null)
        {
            var clock = Stopwatch.StartNew();
            for (long n = 1; !HasQuit; n++)
            {
                beforeFrame?.Invoke();
                Frame(deltaTime);
                long ahead = (long)(n * deltaTime * 1000) - clock.ElapsedMilliseconds;
                if (ahead > 0)
                    Thread.Sleep((int)ahead);
            }
        }

        public static void Frame(float deltaTime = 0.02f)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            mainThread = Thread.CurrentThread;
            frame++;
            Time.now += deltaTime;
            foreach (var b in Behaviours(false))
            {
                if (!b.isOn)
                    continue;
                b.started = true;
                if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour mb)
                    StartCoroutine(mb, routine);
            }
            Time.deltaTime = Time.fixedDeltaTime;
            for (fixedLag += deltaTime; fixedLag >= Time.fixedDeltaTime; fixedLag -= Time.fixedDeltaTime)
            {
                Broadcast("FixedUpdate");
                Resume(c => c.wait is WaitForFixedUpdate);
            }
            Time.deltaTime = deltaTime;
            Broadcast("Update");
            Resume(c => c.frame != frame && (!(c.wait is YieldInstruction) || c.wait is WaitForSeconds && Time.now >= c.until - 1e-6 || c.wait is AsyncOperation a && a.isDone));
            context.RunPosted();
            Broadcast("LateUpdate");
            Camera.RaisePostRender();
            GuiTexts.Clear();
            // OnGUI is sent once per frame here, while Unity calls it several times per frame,
            // once for each GUI event such as layout and repaint.
            Broadcast("OnGUI");
            var due = pendingDestroys.FindAll(d => d.time <= Time.now + 1e-6);
            pendingDestroys.RemoveAll(d => d.time <= Time.now + 1e-6);
            foreach (var d in due)
                DestroyNow(d.obj);
            if (pendingScene != null)
                SceneManager.LoadPending();
            objects.RemoveAll(g => g.destroyed);
            keysDown.Clear();
            if (quitRequested)
            {
                foreach (var b in Behaviours(null))
                    Send(b, "OnApplicationQuit");
                DestroyAll();
                HasQuit = true;
            }
        }

        // Clears the scene (with OnDisable/OnDestroy), scene names, time, input, screen size, pending and posted work and the log; PlayerPrefs are
        // read from their file again.
        public static void Reset()
        {
            mainThread = Thread.CurrentThread;
            DestroyAll();
            pendingDestroys.Clear();
            coroutines.Clear();
            context.posted.Clear();
            keys.Clear();
            keysDown.Clear();
            SetScreen(1920, 1080);
            Time.now = Time.deltaTime = fixedLag = 0;
            PlayerPrefs.prefs = null;
            pendingScene = null;
            SceneManager.active = default;
            SceneNames.Clear();
            quitRequested = HasQuit = false;
            lock (Log)
                Log.Clear();
            GuiTexts.Clear();
        }

        static void DestroyAll()
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null)
                    DestroyNow(go);
            objects.Clear();
        }

        // Enabled Behaviours of active objects: started ones, ones waiting for Start, or (null) all.
        static List<Behaviour> Behaviours(bool? started)
        {
            var list = new List<Behaviour>();
            foreach (var go in objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is Behaviour b && b.isOn && (started == null || b.started == started))
                            list.Add(b);
            return list;
        }

        static void Broadcast(string message)
        {
            foreach (var b in Behaviours(true))
                if (b.isOn)
                    Send(b, message);
        }

        // Calls the message by name (private methods too); an exception is logged and the frame goes on.
        internal static object Send(Component c, string message, object value = null)
        {
            var type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (var t = type; m == null && t != null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == message && mi.GetParameters().Length <= 1 && !mi.IsGenericMethod)
                        {
                            m = mi;
                            break;
                        }
                methods[(type, message)] = m;
            }
            if (m == null)
                return null;
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return null;
            }
        }

        // Brings the messages of go's hierarchy in line with its activity: Awake once, OnEnable/OnDisable on change.
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                Refresh(c);
            foreach (var t in go.transform.children.ToArray())
                Refresh(t.gameObject);
        }

        internal static void Refresh(Component c)
        {
            if (c.destroyed || !(c is Behaviour b))
                return;
            if (!b.awoken && b.gameObject.activeInHierarchy)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            bool on = !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
            if (on != b.isOn)
            {
                b.isOn = on;
                Send(b, on ? "OnEnable" : "OnDisable");
            }
            if (!b.gameObject.activeInHierarchy)
                StopCoroutines(k => k.owner == b);
        }

        internal static void DestroyNow(Object o)
        {
            // Destroying a Transform is silently ignored here, unlike Unity, which logs an error.
            if (ReferenceEquals(o, null) || o.destroyed || o is Transform)
                return;
            if (o is GameObject go)
            {
                go.transform.parent?.children.Remove(go.transform);
                Kill(go);
            }
            else if (o is Component c)
            {
                Kill(c);
                c.gameObject.components.Remove(c);
            }
            else
                o.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            if (go.destroyed)
                return;
            foreach (var c in go.components.ToArray())
                Kill(c);
            foreach (var t in go.transform.children.ToArray())
                Kill(t.gameObject);
            go.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c.destroyed)
                return;
            if (c.isOn)
            {
                c.isOn = false;
                Send(c, "OnDisable");
            }
            if (c.awoken)
            {
                c.awoken = false;
                Send(c, "OnDestroy");
            }
            StopCoroutines(k => k.owner == c);
            c.OnComponentDestroyed();
            c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine, frame = frame };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var c in coroutines)
                if (match(c))
                    c.done = true;
            coroutines.RemoveAll(match);
        }

        // Runs the coroutine to its next yield; a nested IEnumerator or Coroutine is waited for.
        static void Step(Coroutine c)
        {
            while (true)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (c.done)
                    return;
                if (!more)
                {
                    c.done = true;
                    coroutines.Remove(c);
                    if (c.waiter != null && !c.waiter.done && c.waiter.wait == c)
                        Step(c.waiter);
                    return;
                }
                object y = c.routine.Current;
                if (y is IEnumerator nested)
                    y = StartCoroutine(c.owner, nested);
                if (y is Coroutine k)
                {
                    if (k.done)
                        continue;
                    k.waiter = c;
                }
                if (y is WaitForSeconds w)
                    c.until = Time.now + w.seconds;
                c.wait = y;
                return;
            }
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && ready(c))
                    Step(c);
        }
    }

    // The frame thread's synchronization context: what other threads post (WebClient's events) runs inside a frame, after
    // the coroutines, as Unity's does; a callback's exception is logged.
    class FrameContext : SynchronizationContext
    {
        internal readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

        internal void RunPosted()
        {
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var p); n--)
            {
                try
                {
                    p.callback(p.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
