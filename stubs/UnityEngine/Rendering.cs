// Stand-in for the engine's rendering, animation, particles and audio: they keep their state and
// draw nothing. Animator plays state events a host-built controller attaches; a ParticleSystem that
// sends collision messages casts its particle forward and reports the first collider hit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps rendering, audio, animation and particle state in memory without drawing, sounding or
    /// simulating anything; the Animator advances its layers after each engine update, and a
    /// ParticleSystem with collision messages on reports one forward cast's first hit.
    /// </summary>
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object { public FilterMode filterMode = FilterMode.Bilinear; public int anisoLevel = 1; }
    public class Texture2D : Texture { }
    public class Sprite : Object { public Texture2D texture; }
    public class AudioClip : Object { }
    public class Shader : Object
    {
        static readonly List<string> _ids = new List<string>();
        public static int PropertyToID(string name) { int i = _ids.IndexOf(name); if (i < 0) { _ids.Add(name); i = _ids.Count - 1; } return i + 1; }
        /// <summary>
        /// Always gives a new shader with the given name, unlike Unity, which returns null for a
        /// shader it can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Material() { shader = Shader.Find("Standard"); }
        public Material(Material source) { if (source != null) { name = source.name; shader = source.shader; color = source.color; mainTexture = source.mainTexture; Copy(source); } }
        public Material(Shader shader) { this.shader = shader; }
        void Copy(Material s)
        {
            foreach (var p in s._floats) _floats[p.Key] = p.Value;
            foreach (var p in s._colors) _colors[p.Key] = p.Value;
            foreach (var p in s._textures) _textures[p.Key] = p.Value;
        }
        public void SetFloat(int id, float v) => _floats[id] = v;
        public void SetFloat(string n, float v) => SetFloat(Shader.PropertyToID(n), v);
        public float GetFloat(int id) => _floats.TryGetValue(id, out var v) ? v : 0;
        public float GetFloat(string n) => GetFloat(Shader.PropertyToID(n));
        public void SetColor(int id, Color c) => _colors[id] = c;
        public void SetColor(string n, Color c) => SetColor(Shader.PropertyToID(n), c);
        public Color GetColor(int id) => _colors.TryGetValue(id, out var c) ? c : Color.clear;
        public Color GetColor(string n) => GetColor(Shader.PropertyToID(n));
        public void SetTexture(int id, Texture t) => _textures[id] = t;
        public void SetTexture(string n, Texture t) => SetTexture(Shader.PropertyToID(n), t);
        public Texture GetTexture(int id) => _textures.TryGetValue(id, out var t) ? t : null;
        public Texture GetTexture(string n) => GetTexture(Shader.PropertyToID(n));
        /// <summary>
        /// True only for properties set on this material, unlike Unity, which asks whether the
        /// material's shader declares the property.
        /// </summary>
        public bool HasProperty(int id) => _floats.ContainsKey(id) || _colors.ContainsKey(id) || _textures.ContainsKey(id);
        public bool HasProperty(string n) => HasProperty(Shader.PropertyToID(n));
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        bool _instanced;
        /// <summary>As the engine does, reading materials gives this renderer its own copies.</summary>
        public Material[] materials
        {
            get { if (!_instanced) { sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray(); _instanced = true; } return sharedMaterials; }
            set { sharedMaterials = value; _instanced = true; }
        }
        public Material material { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
        /// <summary>
        /// A unit box at the transform's position, unlike Unity, which gives the world bounds of
        /// the rendered geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; public bool flipX, flipY; }
    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        public Mesh sharedMesh;
        public void SetBlendShapeWeight(int i, float w) => _weights[i] = w;
        public float GetBlendShapeWeight(int i) => _weights.TryGetValue(i, out var w) ? w : 0;
    }
    public class MeshFilter : Component { public Mesh mesh, sharedMesh; }

    public class TextMesh : Component { public string text = ""; public Color color = Color.white; public int fontSize; }

    public class Camera : Behaviour
    {
        public Color backgroundColor = Color.black;
    }

    public class Light : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, playOnAwake = true;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which plays the clip scaled by volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale = 1) { }
    }

    /// <summary>An animation event: when the state has played for Time seconds, Method is called on the
    /// animator's GameObject, as a clip's event is.</summary>
    [Serializable]
    public class AnimationStateEvent { public string State; public float Time; public string Method; }

    /// <summary>The controller asset the host builds: the events its states' clips carry.</summary>
    public class RuntimeAnimatorController : Object { public List<AnimationStateEvent> events = new List<AnimationStateEvent>(); }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1;
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<int, (string state, float time)> _layers = new Dictionary<int, (string, float)>();

        static Animator() { Engine.AfterUpdate += () => { foreach (var a in Object.FindObjectsOfType<Animator>()) a.Tick(); }; }

        public string CurrentState(int layer = 0) => _layers.TryGetValue(layer, out var s) ? s.state : null;
        /// <summary>
        /// The fade and normalizedTime are ignored here: the state switches at once and starts from
        /// zero, unlike Unity, which blends over the fade and starts at the given normalized time.
        /// </summary>
        public void CrossFade(string state, float fade, int layer = -1, float normalizedTime = 0) => _layers[Math.Max(layer, 0)] = (state, 0);
        public void Play(string state, int layer = -1, float normalizedTime = 0) => CrossFade(state, 0, layer);
        public void SetBool(string n, bool v) => _bools[n] = v;
        public bool GetBool(string n) => _bools.TryGetValue(n, out var v) && v;
        public void SetFloat(string n, float v) => _floats[n] = v;
        public float GetFloat(string n) => _floats.TryGetValue(n, out var v) ? v : 0;

        void Tick()
        {
            if (!isActiveAndEnabled) return;
            foreach (var layer in _layers.Keys.ToList())
            {
                var (state, t) = _layers[layer];
                float now = t + Time.deltaTime * speed;
                _layers[layer] = (state, now);
                if (runtimeAnimatorController == null) continue;
                foreach (var e in runtimeAnimatorController.events)
                    if (e.State == state && e.Time > t - 1e-6f && e.Time <= now + 1e-6f && !(t == 0 && e.Time == 0 && now == 0))
                        gameObject.SendMessage(e.Method);
            }
        }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection, normal, velocity;
        public Component colliderComponent;
    }

    public class ParticleSystem : Component
    {
        public struct CollisionModule { internal ParticleSystem ps; public bool enabled { get => ps._collision; set => ps._collision = value; } public bool sendCollisionMessages { get => ps._sendMessages; set => ps._sendMessages = value; } public LayerMask collidesWith { get => ps._collidesWith; set => ps._collidesWith = value; } }
        internal float _speed = 20, _range = 100;
        internal bool _collision, _sendMessages;
        internal LayerMask _collidesWith = ~0;
        bool _playing;
        readonly List<ParticleCollisionEvent> _events = new List<ParticleCollisionEvent>();
        public CollisionModule collision => new CollisionModule { ps = this };
        public bool isPlaying => _playing;
        public bool isEmitting => _playing;

        public void Play(bool withChildren = true) { _playing = true; if (_collision && _sendMessages) Emit(1); }
        public void Stop(bool withChildren = true) => _playing = false;
        public void Clear(bool withChildren = true) => _events.Clear();
        /// <summary>
        /// The count is ignored and no particles exist: one cast along the forward axis stands in,
        /// unlike Unity, which emits count particles.
        /// </summary>
        public void Emit(int count)
        {
            if (!(_collision && _sendMessages)) return;
            var own = transform.root.GetComponentsInChildren<Collider>(true);
            if (Physics.Cast(gameObject.scene, transform.position, transform.forward, 0, _range, _collidesWith, QueryTriggerInteraction.Ignore, own, out var hit))
            {
                _events.Clear();
                _events.Add(new ParticleCollisionEvent { intersection = hit.point, normal = hit.normal, velocity = transform.forward * _speed, colliderComponent = hit.collider });
                gameObject.SendMessage("OnParticleCollision", hit.collider.gameObject);
            }
        }
        internal int CollisionEvents(GameObject other, List<ParticleCollisionEvent> into)
        {
            into.Clear();
            into.AddRange(_events.Where(e => e.colliderComponent != null && e.colliderComponent.gameObject == other));
            return into.Count;
        }
    }

    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> events) => ps.CollisionEvents(go, events);
    }
}
