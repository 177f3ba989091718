// Stand-in for the Unity engine's player loop: Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
// coroutines, Invoke and Time, in the engine's order. FrameDriver (not a Unity API) is what the host calls to run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Runs the engine's frames; the host program and the tests call it. Not a Unity API.</summary>
    public static partial class FrameDriver
    {
        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Step(float deltaTime = 1f / 30f) { Engine.Step(deltaTime); }
        public static void Run(int frames, float deltaTime = 1f / 30f) { for (int i = 0; i < frames; i++) Engine.Step(deltaTime); }
        /// <summary>Destroys every object and clears the frame state, as loading a new empty scene with nothing kept would.</summary>
        public static void Reset() { Engine.Reset(); }
        /// <summary>Makes a prefab: an asset object outside the scene whose components don't wake, for Instantiate to copy.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name, true);
            go.isAsset = true;
            return go;
        }
        /// <summary>Quits as the engine does: OnApplicationQuit to every behaviour, PlayerPrefs written, then every object destroyed.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Engine.Behaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled) Engine.CallMessage(mb, "OnApplicationQuit", null);
            Application.RaiseQuitting();
            PlayerPrefs.Save();
            Engine.Reset();
        }
        /// <summary>The prefabs under Resources, by path (the host makes them, as the project's prefab files would): Resources.Load finds them.</summary>
        public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        /// <summary>
        /// The script object assets under Resources (a ScriptableObject's .asset file, with its fields as the editor
        /// saved them), by path: Resources.Load finds them. The host makes them, as it makes the prefabs.
        /// </summary>
        public static readonly Dictionary<string, ScriptableObject> Assets = new Dictionary<string, ScriptableObject>();
        /// <summary>The app loses or regains focus (the player leaves or returns): OnApplicationFocus to every active behaviour, as the engine sends it.</summary>
        public static void Focus(bool gainFocus)
        {
            foreach (MonoBehaviour mb in Engine.Behaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled) Engine.CallMessage(mb, "OnApplicationFocus", gainFocus);
        }
        /// <summary>Builds the objects of the scene of that name when it loads, as the engine does from the scene file (set by the host).</summary>
        public static Action<string> SceneBuilder;
        /// <summary>How many exceptions the game's code has thrown into the engine (the engine logs them and goes on).</summary>
        public static int ExceptionCount { get { return Engine.exceptionCount; } }
    }

    internal static class Engine
    {
        class InvokeEntry { public MonoBehaviour target; public string method; public float time; public float repeat; }
        class Timed { public float time; public Action action; }

        static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Timed> timed = new List<Timed>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int exceptionCount;
        /// <summary>The longest a frame waits for a request to this machine's server, in seconds (then it goes on unanswered).</summary>
        const double AnswerWait = 10;

        internal static void Reset()
        {
            // The requests still on their way reach the server before the next start.
            WWW.AwaitAnswers(AnswerWait);
            Object[] all;
            lock (Object.live) all = Object.live.ToArray();
            foreach (GameObject go in all.OfType<GameObject>().Where(g => g.transform.parent == null).Reverse()) if (go) Object.DestroyImmediate(go);
            lock (Object.live) Object.live.RemoveAll(o => !(o is ScriptableObject));
            awoken.Clear(); started.Clear(); coroutines.Clear(); invokes.Clear(); timed.Clear(); destroyQueue.Clear();
            Time.Reset();
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                         .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                methods[(type, name)] = m;
                return m;
            }
        }

        internal static object CallMessage(object target, string name, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        internal static void Report(Exception e)
        {
            exceptionCount++;
            Debug.LogException(e);
        }

        // Life cycle -------------------------------------------------------------------------------

        internal static void Awaken(Component c, bool enable)
        {
            if (!(c is MonoBehaviour mb) || awoken.Contains(mb)) return;
            awoken.Add(mb);
            CallMessage(mb, "Awake", null);
            if (enable && mb.enabledValue && !mb.destroyed && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnEnable", null);
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (!awoken.Contains(mb)) Awaken(mb, true);
                else if (mb.enabledValue) CallMessage(mb, "OnEnable", null);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                StopCoroutines(mb, x => true);
                if (mb.enabledValue && awoken.Contains(mb)) CallMessage(mb, "OnDisable", null);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (!awoken.Contains(mb)) Awaken(mb, true);
            else CallMessage(mb, "OnEnable", null);
        }
        internal static void Disable(MonoBehaviour mb) { if (awoken.Contains(mb)) CallMessage(mb, "OnDisable", null); }

        internal static void DestroyComponent(Component c, bool wasActive)
        {
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, x => true);
                CancelInvoke(mb, null);
                if (awoken.Contains(mb))
                {
                    if (wasActive && mb.enabledValue) CallMessage(mb, "OnDisable", null);
                    CallMessage(mb, "OnDestroy", null);
                }
                awoken.Remove(mb);
                started.Remove(mb);
            }
            c.gameObject?.components.Remove(c);
            c.MarkDestroyed();
        }

        /// <summary>The objects not kept on load are destroyed, the new scene's objects built, then OnLevelWasLoaded is sent.</summary>
        internal static void LoadScene(string name)
        {
            Object[] all;
            lock (Object.live) all = Object.live.ToArray();
            foreach (GameObject go in all.OfType<GameObject>())
                if (go && !go.isAsset && !go.persistent && go.transform.parent == null) Object.DestroyImmediate(go);
            Application.loadedLevelName = name;
            Application.loadedLevel++;
            FrameDriver.SceneBuilder?.Invoke(name);
            // The engine loads a scene once the objects destroyed this frame are gone: they are not told of it.
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled && !DestroyedThisFrame(mb)) CallMessage(mb, "OnLevelWasLoaded", Application.loadedLevel);
        }

        /// <summary>The component, its object or one of its parents is queued for destruction at the end of this frame.</summary>
        static bool DestroyedThisFrame(Component c)
        {
            if (destroyQueue.Contains(c)) return true;
            for (Transform t = c.transform; t != null; t = t.parent)
                if (destroyQueue.Contains(t.gameObject)) return true;
            return false;
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }
        internal static void Schedule(float delay, Action action)
        {
            if (delay <= 0f) { QueueDestroyAction(action); return; }
            timed.Add(new Timed { time = Time.time + delay, action = action });
        }
        static void QueueDestroyAction(Action action) { timed.Add(new Timed { time = float.MinValue, action = action }); }

        // Frames -----------------------------------------------------------------------------------

        internal static MonoBehaviour[] Behaviours()
        {
            lock (Object.live) return Object.live.OfType<MonoBehaviour>().ToArray();
        }

        internal static void Step(float dt)
        {
            WWW.AwaitAnswers(AnswerWait);
            Time.Advance(dt);
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled && awoken.Contains(mb) && started.Add(mb)) CallMessage(mb, "Start", null);
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled && started.Contains(mb)) CallMessage(mb, "Update", null);
            RunInvokes();
            RunCoroutines(false);
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled && started.Contains(mb)) CallMessage(mb, "LateUpdate", null);
            RunCoroutines(true);
            foreach (Timed t in timed.Where(x => x.time <= Time.time).ToArray()) { timed.Remove(t); t.action(); }
            foreach (Object o in destroyQueue.ToArray()) Object.DestroyImmediate(o);
            destroyQueue.Clear();
        }

        // Invoke -----------------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { target = mb, method = method, time = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) { invokes.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour mb, string method) { return invokes.Any(i => i.target == (object)mb && (method == null || i.method == method)); }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.Where(x => x.time <= Time.time).ToArray())
            {
                if (!invokes.Contains(i)) continue;
                if (i.repeat > 0f) i.time += i.repeat; else invokes.Remove(i);
                if (i.target.destroyed) { invokes.Remove(i); continue; }
                if (i.target.isActiveAndEnabled || i.repeat <= 0f) CallMessage(i.target, i.method, null);
            }
        }

        // Coroutines -------------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            if (routine == null) { c.done = true; return c; }
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner && which(c)).ToArray()) { c.done = true; coroutines.Remove(c); }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.startFrame == Time.frameCount && !endOfFrame) continue;
                if ((c.waiting is WaitForEndOfFrame) != endOfFrame) continue;
                if (c.owner != null && (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)) { c.done = true; coroutines.Remove(c); continue; }
                if (!Ready(c.waiting)) continue;
                Advance(c);
            }
        }

        static bool Ready(object waiting)
        {
            switch (waiting)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= w.until;
                case WaitForSecondsRealtime w: return Time.realtimeSinceStartup >= w.until;
                case Coroutine c: return c.done;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation a: return a.isDone;
                case WaitForEndOfFrame _: return true;
                default: return true;
            }
        }

        static void Advance(Coroutine c)
        {
            c.startFrame = Time.frameCount;
            c.waiting = null;
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); more = false; c.stack.Clear(); break; }
                if (!more) { c.stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (current is WaitForSeconds w) w.until = Time.time + w.seconds;
                if (current is WaitForSecondsRealtime wr) wr.until = Time.realtimeSinceStartup + wr.seconds;
                c.waiting = current;
                if (Ready(current) && current is Coroutine) continue;
                return;
            }
            c.done = true;
            coroutines.Remove(c);
        }
    }

    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal bool done;
        internal int startFrame;
        internal string methodName;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            if (routine != null) stack.Push(routine);
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSecondsRealtime(float time) { seconds = time; until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }
    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        public float progress { get { return isDone ? 1f : 0f; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public static partial class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        // The real time counts from the last whole second of this machine's clock, so that its whole seconds turn with
        // that clock's (a game clock of a server's whole seconds plus whole real seconds since doesn't step back a
        // second when it is set again).
        static readonly double startFraction = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds % 1.0;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedTime { get { return time; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeSinceLevelLoad { get { return time; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)(startFraction + clock.Elapsed.TotalSeconds); } }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; timeScale = 1f; }
    }
}
