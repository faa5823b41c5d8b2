// Stand-in for the engine's player loop. The host drives it with Engine.Step(deltaTime): Start, fixed
// steps (physics, triggers), Update, Invokes and coroutines, LateUpdate, then pending destroys. The
// lifecycle messages (Awake, OnEnable, Start, ...) are found by name, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            public readonly string Method;
            public float Due;
            public readonly float Repeat;
            public Invocation(string method, float due, float repeat) { Method = method; Due = due; Repeat = repeat; }
        }

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<(Object obj, float due)> _destroyQueue = new List<(Object, float)>();
        static int _deferDepth;
        static readonly List<GameObject> _deferred = new List<GameObject>();
        static float _fixedAccumulator;
        internal static bool BuildingAsset;

        public static event Action BeforeUpdate;
        public static event Action AfterUpdate;
        public static event Action FixedStep;
        public static event Action Resetting;

        internal static IEnumerable<GameObject> AllGameObjects => _objects.Where(g => !g._destroyed).ToList();
        internal static void Register(GameObject g) { _objects.Add(g); if (_deferDepth > 0) _deferred.Add(g); }

        /// <summary>Runs a build with Awake/OnEnable held back until it ends, as a loaded scene's
        /// objects wake only once all of them are deserialized.</summary>
        public static IDisposable Defer() { _deferDepth++; return new Scope(EndDefer); }
        /// <summary>Builds objects that stay assets (prefabs): never awake, in no scene.</summary>
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            BuildingAsset = true;
            try { return new GameObject(name, components); } finally { BuildingAsset = false; }
        }

        sealed class Scope : IDisposable { readonly Action _end; public Scope(Action end) { _end = end; } public void Dispose() => _end(); }
        static void EndDefer()
        {
            if (--_deferDepth > 0) return;
            var list = _deferred.ToList();
            _deferred.Clear();
            foreach (var g in list)
                if (!g._destroyed && g.IsLive && g.activeInHierarchy) ActivateOne(g, null);
        }

        /// <summary>Clears every object, scene and queue: a fresh engine for the next run.</summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (var g in _objects) { g._destroyed = true; foreach (var c in g._components) c._destroyed = true; }
            _objects.Clear();
            _destroyQueue.Clear();
            _deferred.Clear();
            _deferDepth = 0;
            _fixedAccumulator = 0;
            Time.Reset();
            // Reseeds with 0, so each run gives the same numbers, while Unity seeds its generator
            // differently at each start.
            Random.InitState(0);
            Input.Reset();
            Debug.Logs.Clear();
            SceneManager.Reset();
            Physics.Reset();
        }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Step(float deltaTime)
        {
            SceneManager.ProcessPending();
            Time.Advance(deltaTime);
            foreach (var b in Behaviours())
                if (b._awoken && !b._started && b.isActiveAndEnabled && !b._destroyed)
                {
                    b._started = true;
                    var r = Call(b, "Start");
                    if (r is IEnumerator e) StartCoroutine(b, e, null);
                }
            // The fixed-step clock grows by the unscaled frame time, so FixedUpdate keeps running
            // when Time.timeScale is 0, unlike Unity, where fixed steps follow scaled time and
            // stop at a zero time scale.
            _fixedAccumulator += deltaTime;
            // Every owed fixed step runs, however long the frame was, while Unity caps the time
            // counted per frame with Time.maximumDeltaTime, so a long frame runs fewer steps
            // there.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                // Time.time is left at the frame's time for the fixed steps, while Unity returns
                // Time.fixedTime inside FixedUpdate.
                Time.inFixedStep = true;
                RunAll("FixedUpdate");
                Safe(() => FixedStep?.Invoke());
                Time.inFixedStep = false;
            }
            Safe(() => BeforeUpdate?.Invoke());
            RunAll("Update");
            Safe(() => AfterUpdate?.Invoke());
            RunInvokes();
            RunCoroutines();
            RunAll("LateUpdate");
            RunDestroys();
            Input.EndFrame();
        }

        internal static IEnumerable<MonoBehaviour> Behaviours() =>
            _objects.Where(g => !g._destroyed && g.IsLive).SelectMany(g => g._components).OfType<MonoBehaviour>().ToList();

        static void RunAll(string message)
        {
            foreach (var b in Behaviours())
                if (b._started && b.isActiveAndEnabled && !b._destroyed) Call(b, message);
        }

        static void RunInvokes()
        {
            foreach (var b in Behaviours())
                foreach (var inv in b._invokes.ToList())
                {
                    if (inv.Due > Time.time + 1e-5f || b._destroyed || !b._invokes.Contains(inv)) continue;
                    if (inv.Repeat >= 0) inv.Due += Math.Max(inv.Repeat, 1e-4f); else b._invokes.Remove(inv);
                    if (b.isActiveAndEnabled || b.gameObject.activeInHierarchy) Call(b, inv.Method);
                }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string method)
        {
            var c = new Coroutine { Method = method, Owner = b };
            c.Stack.Push(routine);
            b._coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void RunCoroutines()
        {
            foreach (var b in Behaviours())
            {
                b._coroutines.RemoveAll(c => c.Stopped);
                foreach (var c in b._coroutines.ToList())
                    if (!c.Stopped && !c.Done && c.Ready()) Advance(c);
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.Stopped && c.Stack.Count > 0)
            {
                var top = c.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.Stack.Clear(); break; }
                if (!moved) { c.Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.Stack.Push(nested); continue; }
                c.Wait = y;
                c.WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.WaitUntilTime = Time.time + w.Seconds;
                return;
            }
            c.Done = true;
            c.Owner._coroutines.Remove(c);
        }

        static void RunDestroys()
        {
            var due = _destroyQueue.Where(d => d.due <= Time.time + 1e-5f).ToList();
            foreach (var d in due) { _destroyQueue.Remove(d); DestroyNow(d.obj); }
            _objects.RemoveAll(g => g._destroyed);
        }

        internal static void QueueDestroy(Object o, float t) => _destroyQueue.Add((o, Time.time + t));

        internal static void DestroyNow(Object o)
        {
            if (o._destroyed) return;
            switch (o)
            {
                case GameObject g:
                    foreach (var ch in g.transform._children.ToList()) DestroyNow(ch.gameObject);
                    foreach (var c in g._components.ToList()) DestroyComponent(c);
                    g.transform._parent?._children.Remove(g.transform);
                    g._destroyed = true;
                    break;
                case Transform t: DestroyNow(t.gameObject); break;
                case Component c: DestroyComponent(c); c._go._components.Remove(c); break;
                default: o._destroyed = true; break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is MonoBehaviour b)
            {
                if (b._enableCalled) { b._enableCalled = false; Call(b, "OnDisable"); }
                if (b._awoken) Call(b, "OnDestroy");
                b._invokes.Clear();
                b._coroutines.Clear();
            }
            c._destroyed = true;
        }

        internal static void Activate(GameObject g, Component only = null)
        {
            if (_deferDepth > 0 || !g.IsLive) return;
            ActivateOne(g, only);
        }

        static void ActivateOne(GameObject g, Component only)
        {
            foreach (var c in (only != null ? new List<Component> { only } : g._components.ToList()))
            {
                if (!(c is MonoBehaviour b) || b._destroyed || !g.activeInHierarchy) continue;
                if (!b._awoken) { b._awoken = true; Call(b, "Awake"); }
                if (b.enabled && !b._enableCalled && g.activeInHierarchy) { b._enableCalled = true; Call(b, "OnEnable"); }
            }
            if (only == null)
                foreach (var ch in g.transform._children.ToList())
                    if (ch.gameObject.activeInHierarchy) ActivateOne(ch.gameObject, null);
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (var ch in g.transform._children.ToList())
                if (ch.gameObject._activeSelf) Deactivate(ch.gameObject);
            foreach (var b in g._components.OfType<MonoBehaviour>().ToList())
            {
                b.StopAllCoroutines();
                b._coroutines.Clear();
                if (b._enableCalled) { b._enableCalled = false; Call(b, "OnDisable"); }
            }
        }

        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            if (!g.IsLive || _deferDepth > 0) return;
            if (!wasActive && g.activeInHierarchy) ActivateOne(g, null);
            else if (wasActive && !g.activeInHierarchy) Deactivate(g);
        }

        internal static void EnabledChanged(Behaviour c)
        {
            if (!(c is MonoBehaviour b) || !c.gameObject.IsLive || _deferDepth > 0) return;
            if (b.enabled) ActivateOne(b.gameObject, b);
            else if (b._enableCalled) { b._enableCalled = false; Call(b, "OnDisable"); }
        }

        internal static void SendMessage(GameObject g, string method, object value)
        {
            // Behaviours without a method of that name are skipped silently, while Unity by
            // default logs an error when no component receives the message.
            foreach (var b in g._components.OfType<MonoBehaviour>().ToList())
                if (FindMethod(b.GetType(), method) != null) Call(b, method, value);
        }

        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (_methods.TryGetValue((t, name), out var m)) return m;
            for (Type k = t; k != null && m == null; k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return _methods[(t, name)] = m;
        }

        /// <summary>Calls a message by name, as the engine does; an exception is logged and the loop goes on.</summary>
        public static object Call(object target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            var a = ps.Select((p, i) => i < args.Length ? args[i] : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            try { return m.Invoke(target, a); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
        }

        static void Safe(Action a) { try { a(); } catch (Exception ex) { Debug.LogException(ex); } }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal string Method;
        internal MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal int WaitFrame;
        internal float WaitUntilTime;
        internal bool Stopped, Done;
        internal bool Ready() => Wait switch
        {
            WaitForSeconds _ => Time.time + 1e-5f >= WaitUntilTime,
            AsyncOperation op => op.isDone,
            Coroutine co => co.Done || co.Stopped,
            _ => Time.frameCount > WaitFrame,
        };
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// A handler added after Complete never runs here, while Unity calls a handler registered
        /// after completion at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        static float _delta;
        internal static bool inFixedStep;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : _delta;
        internal static void Advance(float dt)
        {
            frameCount++;
            _delta = dt * timeScale;
            unscaledDeltaTime = dt;
            time += _delta;
            unscaledTime += dt;
        }
        internal static void Reset() { time = unscaledTime = _delta = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1; }
    }

    public static class Debug
    {
        /// <summary>Every line logged, for the host and the tests to read.</summary>
        public static readonly List<string> Logs = new List<string>();
        public static bool Echo;
        static void Write(string kind, object message)
        {
            string line = kind + message;
            Logs.Add(line);
            if (Echo && (Logs.Count < 2 || Logs[Logs.Count - 2] != line)) System.Console.Error.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        /// <summary>
        /// Only the exception's type and message are logged, without the stack trace Unity adds.
        /// </summary>
        public static void LogException(Exception ex) => Write("Exception: ", ex.GetType().Name + ": " + ex.Message);
    }

    public static class Application
    {
        public static string dataPath = System.IO.Path.Combine(Environment.CurrentDirectory, "Data");
        /// <summary>
        /// The same folder as dataPath, unlike Unity, which gives a separate writable per-user
        /// folder.
        /// </summary>
        public static string persistentDataPath => dataPath;
        public static string version = "1.0";
        public static bool isPlaying => true;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState = CursorLockMode.None;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920, unlike Unity, which reports the current screen or window width.
        /// </summary>
        public static int width = 1920;
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = Color.grey;
        public static float fogDensity = 0.01f;
        public static FogMode fogMode = FogMode.ExponentialSquared;
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing and returns an operation that is already done, unlike Unity, which frees
        /// unused assets and completes the operation later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        /// <summary>Every object in memory, loaded assets included.</summary>
        public static Object[] FindObjectsOfTypeAll(Type t)
        {
            Object._assets.RemoveAll(w => !w.TryGetTarget(out var o) || o._destroyed);
            var assets = Object._assets.Select(w => w.TryGetTarget(out var o) ? o : null);
            return Engine.AllGameObjects.SelectMany(g => g._components.Cast<Object>().Prepend(g)).Concat(assets).Where(t.IsInstanceOfType).ToArray();
        }
    }

    public static class Gizmos
    {
        public static Color color;
        /// <summary>
        /// Draws nothing, while Unity draws the sphere in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 c, float r) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float h = 8) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int a, int b) { } }
    public class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string n) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)] public class RequireComponent : Attribute { public readonly Type[] Types; public RequireComponent(Type t) { Types = new[] { t }; } public RequireComponent(Type a, Type b) { Types = new[] { a, b }; } }
}
