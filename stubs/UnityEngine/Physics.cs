// Stand-in for the engine's physics: simple shapes (boxes and capsules as upright boxes, spheres,
// terrain as a plane), ray/sphere casts and overlaps with layer masks, triggers each fixed step,
// Rigidbody velocity and gravity, and the CharacterController's Move with ground and ceiling stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct LayerMask
    {
        static readonly string[] _layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground",
            "Interactable", "PlayerObject", "CreepObject", "ItemObject", "Ladder", "Wall", "Cull Object Render", "OffMeshLink",
            "PlayerHitbox", "CreepHitbox", "Trigger", "Projectile", "Platform", "CameraCollider", "PostProcessing" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => Array.IndexOf(_layers, name) is int i && i >= 0 && name != "" ? i : -1;
        public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public class Collider : Component
    {
        bool _enabled = true;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger;
        public Vector3 center;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal bool Live => _enabled && !_destroyed && gameObject.activeInHierarchy && gameObject.IsLive;
        internal virtual Vector3 HalfExtents => Vector3.one * 0.5f;
        internal virtual bool IsPlane => false;
        public Bounds bounds => new Bounds(transform.TransformPoint(center), HalfExtents * 2);
        /// <summary>
        /// Min and Max ignore rotation, so every shape is an axis-aligned box around its world
        /// centre; a rotated BoxCollider in Unity turns with its transform.
        /// </summary>
        internal Vector3 Min => bounds.center - HalfExtents;
        internal Vector3 Max => bounds.center + HalfExtents;
        public Vector3 ClosestPoint(Vector3 p) => IsPlane ? new Vector3(p.x, transform.position.y, p.z)
            : new Vector3(Mathf.Clamp(p.x, Min.x, Max.x), Mathf.Clamp(p.y, Min.y, Max.y), Mathf.Clamp(p.z, Min.z, Max.z));
        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        internal Vector3 Scale => Abs(transform.lossyScale);
        internal float MaxScale => Math.Max(Scale.x, Math.Max(Scale.y, Scale.z));

        // Ray against the shape grown by r (a sphere cast); distance along the unit direction.
        internal virtual bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            t = 0; n = Vector3.up;
            Vector3 min = Min - Vector3.one * r, max = Max + Vector3.one * r;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(di) < 1e-8f) { if (oi < lo || oi > hi) return false; continue; }
                float a = (lo - oi) / di, b = (hi - oi) / di;
                Vector3 axis = i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;
                Vector3 na = di > 0 ? -axis : axis;
                if (a > b) (a, b) = (b, a);
                if (a > tmin) { tmin = a; n = na; }
                tmax = Math.Min(tmax, b);
                if (tmin > tmax) return false;
            }
            if (tmax < 0) return false;
            // A ray that starts inside the box hits at distance 0, unlike Unity's Raycast, which
            // does not report a collider that contains the origin.
            t = Math.Max(0, tmin);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 HalfExtents => Vector3.Scale(size, Scale) * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 HalfExtents => Vector3.one * radius * MaxScale;
        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            Vector3 c = bounds.center, oc = o - c;
            float R = radius * MaxScale + r, b = Vector3.Dot(oc, d), q = oc.sqrMagnitude - R * R;
            t = 0; n = Vector3.up;
            if (q > 0 && b > 0) return false;
            float disc = b * b - q;
            if (disc < 0) return false;
            // A start inside the grown sphere gives a hit at distance 0; Unity's casts do not
            // report colliders they start out overlapping.
            t = Math.Max(0, -b - (float)Math.Sqrt(disc));
            n = (o + d * t - c).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        internal override Vector3 HalfExtents
        {
            get
            {
                float r = radius * Math.Max(Scale.x, Scale.z), h = Math.Max(height * Scale.y, 2 * r) / 2;
                return direction == 1 ? new Vector3(r, h, r) : direction == 0 ? new Vector3(h, r, r) : new Vector3(r, r, h);
            }
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override Vector3 HalfExtents => Vector3.Scale(sharedMesh?.bounds.size ?? Vector3.one, Scale) * 0.5f;
    }

    public class TerrainData : Object
    {
        public Vector3 size = new Vector3(1000, 600, 1000);
    }

    public class TerrainCollider : Collider
    {
        public TerrainData terrainData;
        internal override bool IsPlane => true;
        internal override Vector3 HalfExtents => new Vector3(1e6f, 0, 1e6f);
        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            float y = transform.position.y + r;
            n = Vector3.up;
            t = Math.Abs(d.y) < 1e-8f ? -1 : (y - o.y) / d.y;
            if (o.y >= y - 1e-4f && o.y - y < 1e-4f) t = Math.Max(t, 0);
            return t >= 0;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic, useGravity = true, detectCollisions = true;
        public float mass = 1, drag, angularDrag = 0.05f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += f / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += f * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                default: velocity += f; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * f, mode);
        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeForce(new Vector3(x, y, z), mode);
        public void Sleep() => velocity = Vector3.zero;

        /// <summary>
        /// Only linear motion is simulated: angularVelocity and angularDrag never turn the body,
        /// and only a downward ray stops it. It therefore passes through walls and ceilings that a
        /// Unity Rigidbody would collide with.
        /// </summary>
        internal void Simulate(float dt)
        {
            if (isKinematic || _destroyed || !gameObject.activeInHierarchy) return;
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= Math.Max(0, 1 - drag * dt);
            Vector3 step = velocity * dt;
            var own = GetComponentsInChildren<Collider>();
            Collider col = own.FirstOrDefault(c => !c.isTrigger);
            float bottom = col != null ? transform.position.y - col.Min.y : 0;
            // A ray does not meet a collider it starts inside: only what lies below the pivot holds the body.
            var ignore = own.Concat(Physics.Overlap(gameObject.scene, transform.position, 0, ~0, QueryTriggerInteraction.Ignore).Where(c => c.Max.y > transform.position.y + 1e-4f)).ToArray();
            if (col != null && step.y < 0 && Physics.Cast(gameObject.scene, transform.position, Vector3.down, 0, bottom + -step.y, ~0, QueryTriggerInteraction.Ignore, ignore, out var hit))
            {
                transform.position = new Vector3(transform.position.x + step.x, hit.point.y + bottom, transform.position.z + step.z);
                velocity = new Vector3(velocity.x, 0, velocity.z) * Math.Max(0, 1 - 5 * dt);
            }
            else transform.position += step;
        }
    }

    public class ControllerColliderHit
    {
        public CharacterController controller;
        public Collider collider;
        public Vector3 point, normal, moveDirection;
        public float moveLength;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public class CharacterController : Collider
    {
        public float height = 2, radius = 0.5f, slopeLimit = 45, stepOffset = 0.3f, skinWidth = 0.08f, minMoveDistance;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        internal override Vector3 HalfExtents => new Vector3(radius * Scale.x, Math.Max(height / 2, radius) * Scale.y, radius * Scale.z);

        /// <summary>
        /// slopeLimit, stepOffset and minMoveDistance are not read, and horizontal motion is
        /// applied without checks, so Sides is never set; Unity's Move slides along walls and
        /// climbs steps.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            Vector3 start = transform.position, pos = start + new Vector3(motion.x, 0, motion.z);
            var own = GetComponentsInChildren<Collider>();
            float half = HalfExtents.y, offset = (bounds.center - start).y;
            Vector3 mid = pos + Vector3.up * offset;
            if (motion.y <= 0 && Physics.Cast(gameObject.scene, mid, Vector3.down, 0, half + skinWidth - motion.y, ~0, QueryTriggerInteraction.Ignore, own, out var below))
            {
                pos.y = below.point.y + half - offset;
                flags |= CollisionFlags.Below;
                Hit(below, motion);
            }
            else if (motion.y > 0 && Physics.Cast(gameObject.scene, mid, Vector3.up, 0, half + motion.y, ~0, QueryTriggerInteraction.Ignore, own, out var above))
            {
                pos.y = above.point.y - half - offset;
                flags |= CollisionFlags.Above;
                Hit(above, motion);
            }
            else pos.y += motion.y;
            transform.position = pos;
            velocity = Time.deltaTime > 0 ? (pos - start) / Time.deltaTime : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            collisionFlags = flags;
            return flags;
        }

        void Hit(RaycastHit h, Vector3 motion) => SendMessage("OnControllerColliderHit",
            new ControllerColliderHit { controller = this, collider = h.collider, point = h.point, normal = h.normal, moveDirection = motion.normalized, moveLength = motion.magnitude });
    }

    public static class PhysicsSceneExtensions
    {
        public static PhysicsScene GetPhysicsScene(this Scene scene) => new PhysicsScene(scene);
    }

    public struct PhysicsScene
    {
        readonly Scene _scene;
        internal PhysicsScene(Scene scene) { _scene = scene; }
        Scene S => _scene;
        public bool Raycast(Vector3 o, Vector3 d, float max = float.PositiveInfinity, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Physics.Cast(S, o, d, 0, max, mask, q, null, out _);
        public bool Raycast(Vector3 o, Vector3 d, out RaycastHit hit, float max = float.PositiveInfinity, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Physics.Cast(S, o, d, 0, max, mask, q, null, out hit);
        public bool SphereCast(Vector3 o, float r, Vector3 d, out RaycastHit hit, float max = float.PositiveInfinity, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Physics.Cast(S, o, d, r, max, mask, q, null, out hit);
        public int OverlapSphere(Vector3 p, float r, Collider[] results, int mask, QueryTriggerInteraction q)
        {
            var found = Physics.Overlap(S, p, r, mask, q);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers = true;
        static readonly HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();

        static Physics() { Engine.FixedStep += Simulate; }
        internal static void Reset() => _contacts.Clear();

        static IEnumerable<Collider> Colliders(Scene? scene, int mask, QueryTriggerInteraction q) =>
            Engine.AllGameObjects.Where(g => g.IsLive && (scene == null || g.scene == scene.Value) && (mask & 1 << g.layer) != 0)
                  .SelectMany(g => g._components).OfType<Collider>()
                  .Where(c => c.Live && (!c.isTrigger || q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers));

        internal static bool Cast(Scene? scene, Vector3 o, Vector3 d, float r, float max, int mask, QueryTriggerInteraction q, Collider[] ignore, out RaycastHit hit)
        {
            hit = default;
            d = d.normalized;
            bool found = false;
            foreach (var c in Colliders(scene, mask, q))
            {
                if (ignore != null && ignore.Contains(c)) continue;
                if (c.Cast(o, d, r, out float t, out Vector3 n) && t <= max && (!found || t < hit.distance))
                {
                    found = true;
                    hit = new RaycastHit { collider = c, distance = t, normal = n, point = o + d * t - n * r };
                }
            }
            return found;
        }

        internal static Collider[] Overlap(Scene? scene, Vector3 p, float r, int mask, QueryTriggerInteraction q) =>
            Colliders(scene, mask, q).Where(c => (c.ClosestPoint(p) - p).sqrMagnitude <= r * r).ToArray();

        /// <summary>
        /// The default mask ~0 includes the Ignore Raycast layer, which Unity's default of
        /// Physics.DefaultRaycastLayers leaves out.
        /// </summary>
        public static bool Raycast(Vector3 o, Vector3 d, float max = float.PositiveInfinity, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(null, o, d, 0, max, mask, q, null, out _);
        public static bool Raycast(Vector3 o, Vector3 d, out RaycastHit hit, float max = float.PositiveInfinity, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(null, o, d, 0, max, mask, q, null, out hit);
        public static bool Raycast(Ray ray, out RaycastHit hit, float max = float.PositiveInfinity, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(null, ray.origin, ray.direction, 0, max, mask, q, null, out hit);
        public static bool SphereCast(Vector3 o, float r, Vector3 d, out RaycastHit hit, float max = float.PositiveInfinity, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(null, o, d, r, max, mask, q, null, out hit);
        public static Collider[] OverlapSphere(Vector3 p, float r, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Overlap(null, p, r, mask, q);

        static bool Moves(Collider c) => c.attachedRigidbody != null || c is CharacterController || c.GetComponentInParent<CharacterController>() != null;
        static bool Touch(Collider a, Collider b) =>
            a.IsPlane ? b.Min.y <= a.transform.position.y : b.IsPlane ? a.Min.y <= b.transform.position.y :
            a.Min.x <= b.Max.x && b.Min.x <= a.Max.x && a.Min.y <= b.Max.y && b.Min.y <= a.Max.y && a.Min.z <= b.Max.z && b.Min.z <= a.Max.z;

        static void Simulate()
        {
            var objects = Engine.AllGameObjects.Where(g => g.IsLive).ToList();
            foreach (var rb in objects.SelectMany(g => g._components).OfType<Rigidbody>().ToList()) rb.Simulate(Time.fixedDeltaTime);
            var all = objects.SelectMany(g => g._components).OfType<Collider>().Where(c => c.Live).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var t in all.Where(c => c.isTrigger))
                foreach (var o in all)
                    if (o != t && !(o.isTrigger && now.Contains((o, t))) && o.transform.root != t.transform.root && (Moves(t) || Moves(o)) && t.gameObject.scene == o.gameObject.scene && Touch(t, o))
                        now.Add((t, o));
            foreach (var p in now)
                Notify(p, _contacts.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in _contacts.Where(p => !now.Contains(p)).ToList())
                if (p.Item1 && p.Item2) Notify(p, "OnTriggerExit");
            _contacts.Clear();
            _contacts.UnionWith(now);
        }

        static void Notify((Collider t, Collider o) p, string message)
        {
            if (!p.t || !p.o) return;
            p.t.SendMessage(message, p.o);
            if (p.o && p.t) p.o.SendMessage(message, p.t);
        }
    }
}
