// Plain stand-in for Unity's physics, written from the game's scripts' calls: rigidbodies moved by velocity, gravity and
// AddForce; sphere and box colliders (boxes oriented by their transform's rotation) raising trigger and collision messages,
// with a push-out response; overlap, ray and sphere-cast queries. Left out: rotation dynamics, friction, bounce, mesh and
// capsule colliders, continuous collision detection and sleeping.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    public class Rigidbody : Component
    {
        [NonSerialized] Vector3 acceleration, velocityChange; // from AddForce, applied at the next fixed step

        [field: NonSerialized] public Vector3 velocity { get; set; }
        [field: NonSerialized] public Vector3 angularVelocity { get; set; } // kept, not simulated
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            float m = Math.Max(mass, 1e-7f);
            switch (mode)
            {
                case ForceMode.Force: acceleration += force / m; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: velocityChange += force / m; break;
                case ForceMode.VelocityChange: velocityChange += force; break;
            }
        }

        internal bool Dynamic => !isKinematic;
        internal float InverseMass => Dynamic && (constraints & RigidbodyConstraints.FreezePosition) != RigidbodyConstraints.FreezePosition ? 1f / Math.Max(mass, 1e-7f) : 0f;

        // Zeroes the frozen position axes of a velocity or a move.
        internal Vector3 Free(Vector3 v) => new Vector3(
            (constraints & RigidbodyConstraints.FreezePositionX) != 0 ? 0f : v.x,
            (constraints & RigidbodyConstraints.FreezePositionY) != 0 ? 0f : v.y,
            (constraints & RigidbodyConstraints.FreezePositionZ) != 0 ? 0f : v.z);

        internal void Integrate(float dt)
        {
            var (a, dv) = (acceleration, velocityChange);
            acceleration = velocityChange = Vector3.zero;
            if (isKinematic) return;
            var v = velocity + dv + (a + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            velocity = Free(v * Math.Max(0f, 1f - drag * dt));
            if (velocity.sqrMagnitude > 0f) transform.position += velocity * dt;
        }

        internal override void OnLive(bool live) => Physics.Track(this, live);
    }

    public class Collider : Behaviour
    {
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>The point of the collider nearest to position (position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position) => WorldShape().Closest(position);

        internal virtual Shape WorldShape() => Shape.Sphere(transform.position, 0f);
        internal override void OnLive(bool live) => Physics.Track(this, live);
        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        internal override Shape WorldShape() => Shape.Sphere(transform.TransformPoint(center), radius * MaxAbs(transform.lossyScale));
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override Shape WorldShape() =>
            Shape.Box(transform.TransformPoint(center), Shape.Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f, transform.rotation);
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; } // out of the other collider, towards this one
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; } // the other body's velocity minus this one's, before the response
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider?.transform; // as Unity: the body's, else the collider's
    }

    // A collider's volume in world space: a sphere, or a box turned by rotation (radius is then its bounding radius).
    internal struct Shape
    {
        public Vector3 center, half;
        public Quaternion rotation;
        public float radius;
        public bool box;

        public static Shape Sphere(Vector3 c, float r) => new Shape { center = c, radius = r, rotation = Quaternion.identity };
        public static Shape Box(Vector3 c, Vector3 half, Quaternion rot) => new Shape { center = c, half = half, rotation = rot, radius = half.magnitude, box = true };
        public static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        public Vector3 Axis(int i) => rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);
        public Vector3 ToLocal(Vector3 p) => Quaternion.Inverse(rotation) * (p - center);
        // Half size of the axis-aligned box around the shape.
        public Vector3 Extents => box ? Abs(Axis(0)) * half.x + Abs(Axis(1)) * half.y + Abs(Axis(2)) * half.z : new Vector3(radius, radius, radius);
        // Half length of the shape's shadow on a unit axis.
        public float Reach(Vector3 axis) => box
            ? Math.Abs(Vector3.Dot(Axis(0), axis)) * half.x + Math.Abs(Vector3.Dot(Axis(1), axis)) * half.y + Math.Abs(Vector3.Dot(Axis(2), axis)) * half.z
            : radius;

        public Vector3 Closest(Vector3 p)
        {
            if (!box)
            {
                var d = p - center;
                return d.sqrMagnitude <= radius * radius ? p : center + d.normalized * radius;
            }
            var l = ToLocal(p);
            return center + rotation * new Vector3(Math.Clamp(l.x, -half.x, half.x), Math.Clamp(l.y, -half.y, half.y), Math.Clamp(l.z, -half.z, half.z));
        }
    }

    public static class Physics
    {
        public const int AllLayers = -1, DefaultRaycastLayers = ~(1 << 2); // layer 2 is "Ignore Raycast"
        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        const float Skin = 0.001f; // solid contacts this close still count as touching, so resting bodies stay in contact

        public static Vector3 gravity { get; set; } = defaultGravity;

        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static Dictionary<(int, int), Contact> touching = new Dictionary<(int, int), Contact>();

        sealed class Contact
        {
            public Collider a, b;
            public Rigidbody bodyA, bodyB;
            public bool trigger;
            public Vector3 point, normal, velocityA, velocityB; // normal points from a to b
        }

        static Physics()
        {
            Engine.FixedStep += Step;
            Engine.ResetHooks += () => { colliders.Clear(); bodies.Clear(); touching.Clear(); ignoredLayers.Clear(); gravity = defaultGravity; };
        }

        // The layer collision matrix of the project settings, which the host fills: contacts, solid or trigger, between
        // ignored layers are skipped.
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var pair = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore) ignoredLayers.Add(pair); else ignoredLayers.Remove(pair);
        }

        internal static void Track(Collider c, bool live) { if (live) colliders.Add(c); else colliders.Remove(c); }
        internal static void Track(Rigidbody rb, bool live) { if (live) bodies.Add(rb); else bodies.Remove(rb); }

        // ---- Queries ----

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Sphere(position, radius), layerMask, queryTriggerInteraction);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Box(center, Shape.Abs(halfExtents), orientation), layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Sweeps a sphere along the ray; the nearest collider it touches is hit (hit.distance: how far it travelled).
        /// Colliders the sphere already overlaps at the origin are not hit, as in Unity.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            float best = float.PositiveInfinity;
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                var s = c.WorldShape();
                float t = Cast(s, origin, dir, radius, Math.Min(maxDistance, best));
                if (t < 0f || t >= best) continue;
                best = t;
                var back = origin + dir * Math.Max(0f, t - 1e-3f); // just before contact, where the normal is well defined
                hitInfo = new RaycastHit { collider = c, distance = t, point = s.Closest(origin + dir * t), normal = (back - s.Closest(back)).normalized };
            }
            return hitInfo.collider != null;
        }

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q) =>
            colliders.Where(c => !c.destroyed && (layerMask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)).ToArray();

        static Collider[] Overlap(Shape shape, int layerMask, QueryTriggerInteraction q) =>
            Candidates(layerMask, q).Where(c =>
            {
                var s = c.WorldShape();
                return Near(shape, s, 0f) && Penetration(shape, s, out _) >= 0f;
            }).ToArray();

        // The distance a sphere of radius r travels along dir from origin before it touches the shape, or -1. The gap between
        // the moving sphere and the (convex) shape is convex along the ray: find its lowest point, then the first zero before it.
        static float Cast(Shape s, Vector3 origin, Vector3 dir, float r, float maxDistance)
        {
            float Gap(float t) { var p = origin + dir * t; return (p - s.Closest(p)).magnitude - r; }
            if (Gap(0f) <= 0f) return -1f;
            float along = Vector3.Dot(s.center - origin, dir), reach = s.radius + r;
            float hi = Math.Min(maxDistance, along + reach);
            if (hi <= 0f || (origin + dir * Math.Clamp(along, 0f, hi) - s.center).magnitude > reach) return -1f;
            float lo = 0f, top = hi;
            for (int i = 0; i < 60; i++)
            {
                float m1 = lo + (top - lo) / 3f, m2 = top - (top - lo) / 3f;
                if (Gap(m1) < Gap(m2)) top = m2; else lo = m1;
            }
            float lowest = (lo + top) / 2f;
            if (Gap(lowest) > 0f) return -1f;
            lo = 0f; top = lowest;
            for (int i = 0; i < 50; i++)
            {
                float m = (lo + top) / 2f;
                if (Gap(m) > 0f) lo = m; else top = m;
            }
            return top;
        }

        // ---- Contacts between shapes ----

        static bool Near(Shape a, Shape b, float margin)
        {
            var d = Shape.Abs(a.center - b.center);
            var e = a.Extents + b.Extents;
            return d.x <= e.x + margin && d.y <= e.y + margin && d.z <= e.z + margin;
        }

        // How deep a and b overlap (negative: apart), and the normal n pointing from a to b.
        static float Penetration(Shape a, Shape b, out Vector3 n)
        {
            if (a.box && b.box) return BoxBox(a, b, out n);
            if (b.box) return SphereBox(a, b, out n);
            if (a.box) { float d = SphereBox(b, a, out n); n = -n; return d; }
            var between = b.center - a.center;
            float dist = between.magnitude;
            n = dist > 1e-6f ? between / dist : Vector3.up;
            return a.radius + b.radius - dist;
        }

        // Sphere s against box b; n points from the sphere to the box.
        static float SphereBox(Shape s, Shape b, out Vector3 n)
        {
            var l = b.ToLocal(s.center);
            var inside = new Vector3(Math.Clamp(l.x, -b.half.x, b.half.x), Math.Clamp(l.y, -b.half.y, b.half.y), Math.Clamp(l.z, -b.half.z, b.half.z));
            var d = l - inside;
            if (d.sqrMagnitude > 1e-12f)
            {
                float dist = d.magnitude;
                n = b.rotation * (-d / dist);
                return s.radius - dist;
            }
            int axis = 0; // the sphere's centre is inside the box: it leaves through the nearest face
            for (int i = 1; i < 3; i++) if (b.half[i] - Math.Abs(l[i]) < b.half[axis] - Math.Abs(l[axis])) axis = i;
            n = b.Axis(axis) * (l[axis] < 0f ? 1f : -1f);
            return s.radius + b.half[axis] - Math.Abs(l[axis]);
        }

        // Separating axes: the boxes' face normals and the cross products of their edges; the shallowest overlap wins.
        static float BoxBox(Shape a, Shape b, out Vector3 n)
        {
            var t = b.center - a.center;
            var axes = new List<Vector3>(15);
            for (int i = 0; i < 3; i++) { axes.Add(a.Axis(i)); axes.Add(b.Axis(i)); }
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) axes.Add(Vector3.Cross(a.Axis(i), b.Axis(j)));
            float best = float.PositiveInfinity;
            n = Vector3.up;
            foreach (var raw in axes)
            {
                if (raw.sqrMagnitude < 1e-6f) continue;
                var axis = raw.normalized;
                float along = Vector3.Dot(t, axis), overlap = a.Reach(axis) + b.Reach(axis) - Math.Abs(along);
                if (overlap < best) { best = overlap; n = along < 0f ? -axis : axis; }
            }
            return best;
        }

        // A point where the shapes meet: alternate projections onto both, starting from the smaller one's centre.
        static Vector3 MeetingPoint(Shape a, Shape b)
        {
            var (small, big) = a.radius <= b.radius ? (a, b) : (b, a);
            var p = small.center;
            for (int i = 0; i < 4; i++) p = small.Closest(big.Closest(p));
            return p;
        }

        // ---- The fixed step ----

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var rb in bodies.ToArray()) if (!rb.destroyed) rb.Integrate(dt);

            var cols = colliders.Where(c => !c.destroyed).ToArray();
            var rbs = cols.Select(c => c.attachedRigidbody).ToArray();
            var shapes = cols.Select(c => c.WorldShape()).ToArray();
            var now = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < cols.Length; i++)
                for (int j = i + 1; j < cols.Length; j++)
                {
                    Rigidbody ra = rbs[i], rb = rbs[j];
                    if ((ra is null && rb is null) || ReferenceEquals(ra, rb)) continue;
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    bool dynA = ra is object && ra.Dynamic, dynB = rb is object && rb.Dynamic;
                    if (!trigger && !dynA && !dynB) continue;
                    int la = cols[i].gameObject.layer, lb = cols[j].gameObject.layer;
                    if (ignoredLayers.Contains((Math.Min(la, lb), Math.Max(la, lb)))) continue;
                    if (!Near(shapes[i], shapes[j], Skin)) continue;
                    float depth = Penetration(shapes[i], shapes[j], out var n);
                    if (depth < (trigger ? 0f : -Skin)) continue;
                    var contact = new Contact { a = cols[i], b = cols[j], bodyA = ra, bodyB = rb, trigger = trigger, normal = n };
                    now[Key(cols[i], cols[j])] = contact;
                    if (trigger) continue;
                    contact.point = MeetingPoint(shapes[i], shapes[j]);
                    contact.velocityA = dynA ? ra.velocity : Vector3.zero;
                    contact.velocityB = dynB ? rb.velocity : Vector3.zero;
                    if (Resolve(ra, rb, n, depth))
                        for (int k = 0; k < cols.Length; k++)
                            if (rbs[k] is object && (ReferenceEquals(rbs[k], ra) || ReferenceEquals(rbs[k], rb))) shapes[k] = cols[k].WorldShape();
                }

            var before = touching;
            touching = now;
            foreach (var pair in before) // a pair whose collider was destroyed (with its object or alone) ends unannounced
                if ((!now.TryGetValue(pair.Key, out var still) || still.trigger != pair.Value.trigger) && !pair.Value.a.destroyed && !pair.Value.b.destroyed)
                    Notify(pair.Value, "Exit");
            foreach (var pair in now)
                Notify(pair.Value, before.TryGetValue(pair.Key, out var had) && had.trigger == pair.Value.trigger ? "Stay" : "Enter");
        }

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        // Pushes the dynamic bodies apart along n (from a to b) by their inverse masses and stops them moving into each other.
        // Returns whether a body was moved.
        static bool Resolve(Rigidbody a, Rigidbody b, Vector3 n, float depth)
        {
            float ia = a is object ? a.InverseMass : 0f, ib = b is object ? b.InverseMass : 0f, sum = ia + ib;
            if (sum <= 0f) return false;
            if (depth > 0f)
            {
                if (ia > 0f) a.transform.position -= a.Free(n * (depth * ia / sum));
                if (ib > 0f) b.transform.position += b.Free(n * (depth * ib / sum));
            }
            var va = ia > 0f ? a.velocity : Vector3.zero;
            var vb = ib > 0f ? b.velocity : Vector3.zero;
            float closing = Vector3.Dot(vb - va, n);
            if (closing < 0f)
            {
                float j = -closing / sum;
                if (ia > 0f) a.velocity = a.Free(a.velocity - n * (j * ia));
                if (ib > 0f) b.velocity = b.Free(b.velocity + n * (j * ib));
            }
            return depth > 0f;
        }

        static void Notify(Contact c, string phase)
        {
            if (c.trigger)
            {
                Send(c.a, c.bodyA, "OnTrigger" + phase, c.b);
                Send(c.b, c.bodyB, "OnTrigger" + phase, c.a);
                return;
            }
            bool exit = phase == "Exit";
            Send(c.a, c.bodyA, "OnCollision" + phase, Report(c.a, c.b, c.bodyB, c.velocityB - c.velocityA, c.point, -c.normal, exit));
            Send(c.b, c.bodyB, "OnCollision" + phase, Report(c.b, c.a, c.bodyA, c.velocityA - c.velocityB, c.point, c.normal, exit));
        }

        static Collision Report(Collider self, Collider other, Rigidbody otherBody, Vector3 relative, Vector3 point, Vector3 normal, bool exit) => new Collision
        {
            collider = other,
            gameObject = other.gameObject,
            rigidbody = otherBody,
            relativeVelocity = relative,
            contacts = exit ? new ContactPoint[0]
                : new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } },
        };

        // The message goes to the scripts on the collider's object and, if the body is on another object, on the body's;
        // disabled scripts get it too (as in Unity), scripts on inactive or destroyed objects do not.
        static void Send(Collider self, Rigidbody body, string message, object arg)
        {
            var targets = self.gameObject.GetComponents<MonoBehaviour>().AsEnumerable();
            if (body is object && !ReferenceEquals(body.gameObject, self.gameObject)) targets = targets.Concat(body.gameObject.GetComponents<MonoBehaviour>());
            foreach (var mb in targets.ToArray())
                if (!mb.destroyed && !mb.gameObject.destroyed && mb.gameObject.activeInHierarchy) Engine.Send(mb, message, arg);
        }
    }
}
