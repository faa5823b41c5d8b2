// Stand-in for the engine's object model: Object (with the engine's null), GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject, and Instantiate's deep clone of a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        string _name = "";
        internal bool _destroyed;
        internal static readonly List<WeakReference<Object>> _assets = new List<WeakReference<Object>>();
        public Object() { if (!(this is GameObject) && !(this is Component)) _assets.Add(new WeakReference<Object>(this)); }

        public virtual string name { get => _name; set => _name = value; }
        /// <summary>
        /// Unity's ToString adds the type name in parentheses after the name; this returns the name
        /// alone.
        /// </summary>
        public override string ToString() => name;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && IsNull(this);
        public override int GetHashCode() => _id;

        public static void Destroy(Object obj, float t = 0) { if (!IsNull(obj)) Engine.QueueDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // Unity applies DontDestroyOnLoad only to root objects and warns for a child; here a
            // child's whole root hierarchy is moved.
            if (go != null) go.transform.root.gameObject.MoveToScene(SceneManager.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.AllGameObjects.Where(g => g.activeInHierarchy && g.scene.IsValid()).SelectMany(g => g._components).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);
        /// <summary>
        /// worldPositionStays is ignored, so the clone is placed as by the two-argument overload;
        /// Unity uses the flag to choose between keeping the world position and keeping the local
        /// one.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, position, rotation);

        static Object Clone(Object original, Transform parent, Vector3? pos = null, Quaternion? rot = null)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                // MemberwiseClone copies fields shallowly, so lists and nested objects are shared
                // with the source, unlike Unity, which copies the serialized data into the new
                // instance.
                var copy = (ScriptableObject)so.MemberwiseClone();
                copy.ResetId();
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            using (Engine.Defer())
            {
                clone = CloneHierarchy(srcGo, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                clone.name = srcGo.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, pos == null);
                else clone.MoveToScene(SceneManager.ActiveData);
                if (pos != null) { clone.transform.position = pos.Value; clone.transform.rotation = rot.Value; }
            }
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false);
            go._activeSelf = src._activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src._components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform._children)
            {
                var cg = CloneHierarchy(child.gameObject, map);
                cg.transform.SetParentLocal(go.transform);
            }
            return go;
        }

        // A script's public and [SerializeField] fields; an engine component's whole state.
        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly) && !f.Name.Contains("k__BackingField"))
                        yield return f;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (v is string || t.IsPrimitive || t.IsEnum) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map));
                return nl;
            }
            if (t.Assembly != typeof(object).Assembly && t.Namespace != "UnityEngine" && (t.IsValueType || t.IsDefined(typeof(SerializableAttribute))))
            {
                var n = t.IsValueType ? v : Activator.CreateInstance(t, true);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly) f.SetValue(n, CopyValue(f.GetValue(v), map));
                return n;
            }
            return v;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal SceneManagement.SceneData _scene;
        internal bool _isAsset;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            _isAsset = Engine.BuildingAsset;
            // Every object here gets a RectTransform; Unity gives ordinary objects a plain
            // Transform, so GetComponent<RectTransform>() finds one where Unity returns null.
            transform = new RectTransform();
            Attach(transform);
            if (!_isAsset) _scene = SceneManager.ActiveData;
            Engine.Register(this);
        }

        internal void Attach(Component c)
        {
            c._go = this;
            _components.Add(c);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject._scene);
        internal bool IsLive => !_isAsset && !transform.root.gameObject._isAsset;

        internal void MoveToScene(SceneManagement.SceneData s)
        {
            if (transform.parent != null) transform.SetParent(null, true);
            _scene = s;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            if (!value) { if (was) Engine.Deactivate(this); _activeSelf = false; }
            else { _activeSelf = true; if (activeInHierarchy) Engine.Activate(this); }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in r.Types)
                    if (GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            if (activeInHierarchy) Engine.Activate(this, c);
            return c;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => _components.FirstOrDefault(t.IsInstanceOfType);
        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }
        static void Collect<T>(GameObject g, bool inactive, List<T> result)
        {
            if (!inactive && !g.activeInHierarchy) return;
            result.AddRange(g._components.OfType<T>());
            foreach (var ch in g.transform._children) Collect(ch.gameObject, inactive, result);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }
        /// <summary>
        /// Plain string compare: an undefined tag just gives false, whereas Unity reports an error
        /// for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;
        public void SendMessage(string method, object value = null) => Engine.SendMessage(this, method, value);

        public static GameObject Find(string name) => Engine.AllGameObjects.FirstOrDefault(g => g.name == name && g.IsLive && g.activeInHierarchy);
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string type) : base($"The object of type '{type}' has been destroyed but you are still trying to access it.") { }
    }

    public class Component : Object
    {
        internal GameObject _go;
        public GameObject gameObject => _destroyed ? throw new MissingReferenceException(GetType().Name) : _go;
        public Transform transform => gameObject?.transform;
        public override string name { get => _go.name; set => _go.name = value; }
        public string tag { get => _go.tag; set => _go.tag = value; }
        public T GetComponent<T>() => _go.GetComponent<T>();
        public Component GetComponent(Type t) => _go.GetComponent(t);
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public bool TryGetComponent<T>(out T c) => _go.TryGetComponent(out c);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _go.GetComponentInParent<T>(includeInactive);
        public bool CompareTag(string t) => _go.tag == t;
        public void SendMessage(string method, object value = null) => _go.SendMessage(method, value);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _enableCalled;
        internal readonly List<Engine.Invocation> _invokes = new List<Engine.Invocation>();
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public void Invoke(string method, float time) => _invokes.Add(new Engine.Invocation(method, Time.time + time, -1));
        public void InvokeRepeating(string method, float time, float repeatRate) => _invokes.Add(new Engine.Invocation(method, Time.time + time, repeatRate));
        public void CancelInvoke() => _invokes.Clear();
        public void CancelInvoke(string method) => _invokes.RemoveAll(i => i.Method == method);
        public bool IsInvoking(string method) => _invokes.Any(i => i.Method == method);
        public bool IsInvoking() => _invokes.Count > 0;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string method, object value = null)
        {
            var m = Engine.FindMethod(GetType(), method);
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Engine.StartCoroutine(this, routine, method);
        }
        public void StopCoroutine(string method) { foreach (var c in _coroutines.Where(c => c.Method == method)) c.Stopped = true; }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stopped = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in _coroutines.Where(c => c.Stack.Contains(routine))) c.Stopped = true; }
        public void StopAllCoroutines() { foreach (var c in _coroutines) c.Stopped = true; }
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t)
        {
            var so = (ScriptableObject)Activator.CreateInstance(t, true);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
        /// <summary>
        /// Empty body: a cloned ScriptableObject keeps the _id copied by MemberwiseClone and so
        /// shares GetHashCode with its source, unlike Unity, where each instance gets its own ID.
        /// </summary>
        internal void ResetId() { }
    }
}
