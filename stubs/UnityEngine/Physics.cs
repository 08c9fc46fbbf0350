// Stand-in for the Unity engine's physics queries and bodies (Collider and its box, sphere, capsule, mesh and
// terrain kinds, Rigidbody, Physics.Raycast/SphereCast, RaycastHit, Collision, LayerMask): there is no
// simulation, so bodies keep what is set on them and no collision is ever reported; rays and swept spheres are
// tested against the shapes of the enabled colliders on active objects, in world space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public partial class Collider : Component
    {
        [SerializeField] bool m_enabled = true;
        public bool isTrigger;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        /// <summary>World-space box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local;
                return LocalBox(out local) ? transform.TransformBounds(local) : new Bounds(transform.position, Vector3.zero);
            }
        }

        /// <summary>The shape as a box in the collider's local space, where it has one.</summary>
        internal virtual bool LocalBox(out Bounds box) { box = default(Bounds); return false; }

        /// <summary>Distance along the ray (direction of unit length) to the shape grown by the given radius, and
        /// the surface normal there; false when the ray misses or starts inside.</summary>
        internal virtual bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal)
        {
            Bounds box;
            if (!LocalBox(out box)) { distance = 0f; normal = Vector3.zero; return false; }
            return CastBox(transform, box, origin, direction, radius, out distance, out normal);
        }

        internal static bool CastBox(Transform t, Bounds box, Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 scale = t.lossyScale;
            Vector3 grow = new Vector3(Div(radius, scale.x), Div(radius, scale.y), Div(radius, scale.z));
            Vector3 min = box.min - grow, max = box.max + grow;
            Vector3 o = t.InverseTransformPoint(origin);
            Vector3 d = t.InverseTransformPoint(origin + direction) - o;
            int axis;
            float sign;
            if (!EnterBox(o, d, min, max, out distance, out axis, out sign)) return false;
            var local = Vector3.zero;
            local[axis] = sign / (scale[axis] == 0f ? 1f : scale[axis]);
            normal = t.TransformDirection(local).normalized;
            return true;
        }

        /// <summary>The slab test: the distance along the ray (in units of <paramref name="d"/>) at which it enters the
        /// axis-aligned box, the axis of the face it enters by and that face's side (-1 for min, 1 for max); false when
        /// the ray misses or starts inside.</summary>
        internal static bool EnterBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float distance, out int axis, out float sign)
        {
            distance = 0f;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            axis = -1;
            sign = 0f;
            for (int ii = 0; ii < 3; ++ii)
            {
                if (Math.Abs(d[ii]) < 1e-12f)
                {
                    if (o[ii] < min[ii] || o[ii] > max[ii]) return false;
                    continue;
                }
                float t1 = (min[ii] - o[ii]) / d[ii], t2 = (max[ii] - o[ii]) / d[ii];
                float s = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tNear) { tNear = t1; axis = ii; sign = s; }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar) return false;
            }
            if (axis < 0 || tNear < 0f) return false;
            distance = tNear;
            return true;
        }

        internal static float Div(float a, float b) { return b == 0f ? a : a / Math.Abs(b); }
        internal static float MaxAbs(float a, float b) { return Math.Max(Math.Abs(a), Math.Abs(b)); }

        internal static bool CastSphere(Vector3 center, float radius, Vector3 origin, Vector3 direction, out float distance)
        {
            distance = 0f;
            Vector3 m = origin - center;
            float b = Vector3.Dot(m, direction), c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0f) return false;
            if (b > 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            distance = -b - (float)Math.Sqrt(disc);
            return distance >= 0f;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override bool LocalBox(out Bounds box) { box = new Bounds(center, size); return true; }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override bool LocalBox(out Bounds box) { box = new Bounds(center, Vector3.one * (radius * 2f)); return true; }
        internal override bool Cast(Vector3 origin, Vector3 direction, float grow, out float distance, out Vector3 normal)
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.TransformPoint(center);
            normal = Vector3.zero;
            if (!CastSphere(c, radius * MaxAbs(MaxAbs(s.x, s.y), s.z) + grow, origin, direction, out distance)) return false;
            normal = (origin + direction * distance - c).normalized;
            return true;
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>The axis of the capsule: 0 is x, 1 is y, 2 is z.</summary>
        public int direction = 1;

        internal override bool LocalBox(out Bounds box)
        {
            Vector3 size = Vector3.one * (radius * 2f);
            size[direction] = Math.Max(height, radius * 2f);
            box = new Bounds(center, size);
            return true;
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, float grow, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 s = transform.lossyScale;
            var axisLocal = Vector3.zero;
            axisLocal[direction] = 1f;
            float r = radius * MaxAbs(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Math.Max(0f, height * Math.Abs(s[direction]) * 0.5f - r);
            r += grow;
            Vector3 axis = transform.TransformDirection(axisLocal).normalized;
            Vector3 c = transform.TransformPoint(center);
            Vector3 a = c - axis * half, b = c + axis * half;
            // Starting inside gives no hit.
            if (DistanceToSegment(origin, a, b) <= r) return false;
            bool hit = false;
            float best = float.PositiveInfinity;
            // The side: solve |(o + t d - a) x axis| = r for the part between the caps.
            Vector3 m = origin - a;
            Vector3 dPerp = dir - axis * Vector3.Dot(dir, axis), mPerp = m - axis * Vector3.Dot(m, axis);
            float qa = Vector3.Dot(dPerp, dPerp), qb = 2f * Vector3.Dot(dPerp, mPerp), qc = Vector3.Dot(mPerp, mPerp) - r * r;
            if (qa > 1e-12f)
            {
                float disc = qb * qb - 4f * qa * qc;
                if (disc >= 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(m + dir * t, axis);
                    if (t >= 0f && along >= 0f && along <= 2f * half) { best = t; hit = true; }
                }
            }
            foreach (Vector3 cap in new[] { a, b })
            {
                float t;
                if (CastSphere(cap, r, origin, dir, out t) && t < best) { best = t; hit = true; }
            }
            if (!hit) return false;
            distance = best;
            Vector3 p = origin + dir * best;
            Vector3 onAxis = a + axis * Mathf.Clamp(Vector3.Dot(p - a, axis), 0f, 2f * half);
            normal = (p - onAxis).normalized;
            return true;
        }

        static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len = Vector3.Dot(ab, ab);
            float t = len > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / len) : 0f;
            return (p - (a + ab * t)).magnitude;
        }
    }

    /// <summary>Tested as the box of its mesh, or, without one, as the world box of the renderer beside it.</summary>
    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override bool LocalBox(out Bounds box)
        {
            box = default(Bounds);
            if (sharedMesh == null || sharedMesh.vertexCount == 0) return false;
            box = sharedMesh.bounds;
            return true;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal)
        {
            Bounds box;
            if (LocalBox(out box)) return CastBox(transform, box, origin, direction, radius, out distance, out normal);
            distance = 0f;
            normal = Vector3.zero;
            Renderer r = GetComponent<Renderer>();
            if (r == null) return false;
            Bounds world = r.bounds;
            world.extents += Vector3.one * radius;
            int axis;
            float sign;
            if (!EnterBox(origin, direction, world.min, world.max, out distance, out axis, out sign)) return false;
            normal[axis] = sign;
            return true;
        }
    }

    /// <summary>No terrain data is held, so rays pass through it.</summary>
    public partial class TerrainCollider : Collider { }

    public partial class Terrain : Behaviour { }

    public struct RaycastHit
    {
        Vector3 m_point, m_normal;
        float m_distance;
        Collider m_collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_collider = collider;
            m_point = point;
            m_normal = normal;
            m_distance = distance;
        }

        public Vector3 point { get { return m_point; } set { m_point = value; } }
        public Vector3 normal { get { return m_normal; } set { m_normal = value; } }
        public float distance { get { return m_distance; } set { m_distance = value; } }
        public Collider collider { get { return m_collider; } }
        public Transform transform { get { return m_collider != null ? m_collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_collider != null ? m_collider.attachedRigidbody : null; } }
    }

    /// <summary>What OnCollisionEnter receives. The stand-in runs no simulation, so it never sends one itself.</summary>
    public class Collision
    {
        internal Collider m_collider;
        public Collider collider { get { return m_collider; } }
        public GameObject gameObject { get { return m_collider != null ? m_collider.gameObject : null; } }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Cast(ray.origin, ray.direction, 0f, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Cast(ray.origin, ray.direction, 0f, out hitInfo, distance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { return Cast(ray.origin, ray.direction, 0f, out hitInfo, distance, layerMask); }

        /// <summary>Sweeps a sphere along the ray; the hit point is where it touches the first collider.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            return Cast(origin, direction, radius, out hitInfo, distance, layerMask);
        }

        static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            float best = maxDistance;
            foreach (GameObject go in World.objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy || go.layer < 0 || go.layer > 31 || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.m_components)
                {
                    var col = c as Collider;
                    if (col == null || col.m_destroyed || !col.enabled) continue;
                    float d;
                    Vector3 n;
                    if (!col.Cast(origin, dir, radius, out d, out n) || d > best) continue;
                    best = d;
                    hitInfo = new RaycastHit(col, origin + dir * d - n * radius, n, d);
                    found = true;
                }
            }
            return found;
        }
    }

    public partial class Rigidbody : Component
    {
        public bool isKinematic;
        public bool detectCollisions = true;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public Vector3 velocity;
        public CollisionDetectionMode collisionDetectionMode;

        /// <summary>Changes the velocity as an explosion at the position would (there is no simulation to move
        /// the body); a radius of 0 reaches any distance.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            if (isKinematic) return;
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 offset = transform.position - from;
            float dist = offset.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 force = (dist > 0f ? offset / dist : Vector3.up) * (explosionForce * falloff);
            switch (mode)
            {
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                default: velocity += force * Time.fixedDeltaTime; break;
            }
        }
    }

    public struct LayerMask
    {
        static readonly string[] s_names = new string[32];
        int m_mask;

        static LayerMask()
        {
            s_names[0] = "Default";
            s_names[1] = "TransparentFX";
            s_names[2] = "Ignore Raycast";
            s_names[4] = "Water";
            s_names[5] = "UI";
        }

        public int value { get { return m_mask; } set { m_mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_mask = intVal }; }

        /// <summary>The layer index of a name. The project's layer settings are not part of the sources, so a user
        /// layer gets the next free index (from 8) the first time its name is asked for; -1 when all are taken.</summary>
        public static int NameToLayer(string layerName)
        {
            lock (s_names)
            {
                int index = Array.IndexOf(s_names, layerName);
                if (index >= 0 || string.IsNullOrEmpty(layerName)) return index;
                for (int ii = 8; ii < 32; ++ii)
                    if (s_names[ii] == null) { s_names[ii] = layerName; return ii; }
                return -1;
            }
        }
    }
}
