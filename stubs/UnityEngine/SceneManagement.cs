// Stand-in for the engine's scene manager: the host registers a builder for each scene by build
// index and path; loading a scene runs its builder into a new Scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes load only from builders the host registers, and each load or unload waits in a queue
    /// until the engine runs it, each load running its builder into a new scene.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None, Physics2D, Physics3D }
    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
    }

    internal sealed class SceneData
    {
        static int _nextHandle;
        public readonly int handle = ++_nextHandle;
        public string name, path;
        public int buildIndex;
        public bool isLoaded;
    }

    public struct Scene
    {
        internal readonly SceneData _data;
        internal Scene(SceneData data) { _data = data; }
        public int handle => _data?.handle ?? 0;
        public string name => _data?.name;
        public string path => _data?.path;
        public int buildIndex => _data?.buildIndex ?? -1;
        public bool isLoaded => _data != null && _data.isLoaded;
        public bool IsValid() => _data != null && _data.isLoaded;
        public GameObject[] GetRootGameObjects() { var d = _data; return Engine.AllGameObjects.Where(g => g.transform.parent == null && g._scene == d && d != null).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a._data == b._data;
        public static bool operator !=(Scene a, Scene b) => a._data != b._data;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        sealed class Entry { public int index; public string path; public Action<Scene> build; }
        static readonly List<Entry> _registry = new List<Entry>();
        static readonly List<SceneData> _loaded = new List<SceneData>();
        static readonly List<Action> _pending = new List<Action>();
        static SceneData _active;
        static SceneData _dontDestroy;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneData ActiveData => _active ??= NewScene("Untitled", "", -1);
        internal static SceneData DontDestroyScene => _dontDestroy ??= new SceneData { name = "DontDestroyOnLoad", isLoaded = true, buildIndex = -1 };

        /// <summary>Host side: a scene's builder, by build index and path (its name is the path's file name).</summary>
        public static void Register(int buildIndex, string path, Action<Scene> build)
        {
            _registry.RemoveAll(e => e.index == buildIndex);
            _registry.Add(new Entry { index = buildIndex, path = path, build = build });
        }

        internal static void Reset()
        {
            _loaded.Clear();
            _pending.Clear();
            _active = null;
            _dontDestroy = null;
        }

        static SceneData NewScene(string name, string path, int index)
        {
            var d = new SceneData { name = name, path = path, buildIndex = index, isLoaded = true };
            _loaded.Add(d);
            return d;
        }

        static Entry Find(string nameOrPath) =>
            _registry.FirstOrDefault(e => e.path == nameOrPath || System.IO.Path.GetFileNameWithoutExtension(e.path) == nameOrPath)
            ?? throw new ArgumentException($"Scene '{nameOrPath}' couldn't be loaded because it has not been added to the build settings");

        static Scene Build(Entry e, LoadSceneMode mode)
        {
            var d = NewScene(System.IO.Path.GetFileNameWithoutExtension(e.path), e.path, e.index);
            var scene = new Scene(d);
            var before = _active;
            _active = d;
            using (Engine.Defer()) e.build(scene);
            if (mode == LoadSceneMode.Additive) _active = before;
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        static void LoadSingle(Entry e)
        {
            foreach (var d in _loaded.ToList()) Unload(d);
            Build(e, LoadSceneMode.Single);
        }

        static void Unload(SceneData d)
        {
            foreach (var g in new Scene(d).GetRootGameObjects()) Engine.DestroyNow(g);
            d.isLoaded = false;
            _loaded.Remove(d);
            if (_active == d) _active = _loaded.FirstOrDefault();
        }

        internal static void ProcessPending()
        {
            var list = _pending.ToList();
            _pending.Clear();
            foreach (var a in list) a();
        }

        public static void LoadScene(int buildIndex) { var e = _registry.First(r => r.index == buildIndex); _pending.Add(() => LoadSingle(e)); }
        public static void LoadScene(string name) { var e = Find(name); _pending.Add(() => LoadSingle(e)); }

        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single) =>
            LoadSceneAsync(name, new LoadSceneParameters(mode));
        /// <summary>
        /// The localPhysicsMode is ignored here, unlike Unity, which gives the loaded scene its own
        /// physics scene when the mode is not None.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneParameters p)
        {
            var e = Find(name);
            var op = new AsyncOperation();
            _pending.Add(() =>
            {
                if (p.loadSceneMode == LoadSceneMode.Single) LoadSingle(e); else Build(e, LoadSceneMode.Additive);
                op.Complete();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            _pending.Add(() => { if (scene._data != null && scene._data.isLoaded) Unload(scene._data); op.Complete(); });
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string name) => UnloadSceneAsync(GetSceneByPath(name).IsValid() ? GetSceneByPath(name) : GetSceneByName(name));

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            go._scene = scene._data;
        }

        public static Scene GetActiveScene() => new Scene(ActiveData);
        public static Scene GetSceneByName(string name) => new Scene(_loaded.FirstOrDefault(d => d.name == name));
        public static Scene GetSceneByPath(string path) => new Scene(_loaded.FirstOrDefault(d => d.path == path));
        public static int sceneCount => _loaded.Count;
        public static Scene GetSceneAt(int i) => new Scene(_loaded[i]);
    }
}
