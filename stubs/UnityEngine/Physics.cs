// Stand-in for the Unity engine's physics: plain shapes, queries, contacts and rigidbody integration, headless.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for the engine's physics without running it, with colliders, queries, joints,
    /// rigidbodies and a step that detects and resolves contacts. Each collider turns its transform
    /// and settings into a world Shape, which is either an oriented box or a capsule. The raycast,
    /// sphere cast and overlap queries test those shapes one by one for every enabled collider in
    /// the layer mask. Forces added to a Rigidbody wait until Simulate runs. Simulate first applies
    /// joints, then integrates each body, then sweeps the shapes along x to find touching pairs,
    /// pushes dynamic bodies apart and sends Enter, Stay or Exit messages by comparing this step's
    /// contacts with the last step's. Gravity, ignored pairs and the stored contacts are static,
    /// and Reset restores them.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                var rb = rigidbody;
                return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public struct ContactPoint
    {
        internal Collider m_This, m_Other;
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float separation { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public Collider thisCollider => m_This;
        public Collider otherCollider => m_Other;
    }

    // What one side of a contact learns about the other side.
    public class Collision
    {
        readonly ContactPoint[] m_Contacts;

        internal Collision(Collider other, Vector3 relativeVelocity, Vector3 impulse, ContactPoint[] contacts)
        {
            collider = other;
            this.relativeVelocity = relativeVelocity;
            this.impulse = impulse;
            m_Contacts = contacts ?? Array.Empty<ContactPoint>();
        }

        public Collider collider { get; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 relativeVelocity { get; }
        public Vector3 impulse { get; }
        public int contactCount => m_Contacts.Length;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public ContactPoint GetContact(int index) => m_Contacts[index];
        public int GetContacts(ContactPoint[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
        public int GetContacts(List<ContactPoint> contacts)
        {
            contacts.Clear();
            contacts.AddRange(m_Contacts);
            return m_Contacts.Length;
        }
    }

    // ---- colliders: each gives its world shape (an oriented box, or a capsule, a sphere being a capsule of no length)

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.gameObject.GetComponent(typeof(Rigidbody)) is Rigidbody rb) return rb;
                return null;
            }
        }

        // Empty at the origin when the collider is disabled or its object inactive, as in the engine.
        public Bounds bounds
            => enabled && gameObject.activeInHierarchy && TryShape(out var s) ? s.bounds : new Bounds(Vector3.zero, Vector3.zero);

        // The point itself when it is inside, else the nearest point of the surface.
        public Vector3 ClosestPoint(Vector3 position) => TryShape(out var s) ? s.Closest(position) : position;
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !TryShape(out var s) || !Physics.RayShape(s, ray.origin, ray.direction, maxDistance, out float t, out Vector3 n)) return false;
            hitInfo = new RaycastHit { m_Collider = this, point = ray.origin + ray.direction * t, normal = n, distance = t };
            return true;
        }

        internal bool TryShape(out Physics.Shape shape) => TryShape(transform.position, transform.rotation, out shape);
        internal virtual bool TryShape(Vector3 position, Quaternion rotation, out Physics.Shape shape) { shape = default; return false; }

        internal static Vector3 Abs(Vector3 v) => new Vector3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool TryShape(Vector3 position, Quaternion rotation, out Physics.Shape shape)
        {
            var scale = transform.lossyScale;
            shape = Physics.Shape.Box(position + rotation * Vector3.Scale(center, scale), rotation, Abs(Vector3.Scale(size, scale)) * 0.5f);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal override bool TryShape(Vector3 position, Quaternion rotation, out Physics.Shape shape)
        {
            var scale = Abs(transform.lossyScale);
            var c = position + rotation * Vector3.Scale(center, transform.lossyScale);
            shape = Physics.Shape.Capsule(c, c, MathF.Abs(radius) * MathF.Max(scale.x, MathF.Max(scale.y, scale.z)));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override bool TryShape(Vector3 position, Quaternion rotation, out Physics.Shape shape)
        {
            var scale = Abs(transform.lossyScale);
            int d = Mathf.Clamp(direction, 0, 2);
            float r = MathF.Abs(radius) * MathF.Max(scale[(d + 1) % 3], scale[(d + 2) % 3]);
            float half = MathF.Max(0f, MathF.Abs(height) * scale[d] * 0.5f - r);
            var axis = Vector3.zero;
            axis[d] = 1f;
            axis = rotation * axis;
            var c = position + rotation * Vector3.Scale(center, transform.lossyScale);
            shape = Physics.Shape.Capsule(c - axis * half, c + axis * half, r);
            return true;
        }
    }

    // The mesh is taken as its bounding box.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        internal override bool TryShape(Vector3 position, Quaternion rotation, out Physics.Shape shape)
        {
            shape = default;
            if (sharedMesh == null) return false;
            var b = sharedMesh.bounds;
            var scale = transform.lossyScale;
            shape = Physics.Shape.Box(position + rotation * Vector3.Scale(b.center, scale), rotation, Abs(Vector3.Scale(b.size, scale)) * 0.5f);
            return true;
        }
    }

    // ---- rigidbody

    public class Rigidbody : Component
    {
        Vector3 linVel, angVel;
        float m_Mass = 1f;
        Vector3 m_CenterOfMass;
        bool centerOfMassSet;
        // Velocity changes waiting for the next step: the first of each pair is scaled by the step's length.
        Vector3 linPerSecond, linNow, angPerSecond, angNow;
        Vector3? movePosition;
        Quaternion? moveRotation;

        public Vector3 linearVelocity { get => linVel; set => linVel = value; }
        public Vector3 velocity { get => linVel; set => linVel = value; }
        public Vector3 angularVelocity { get => angVel; set => angVel = value; }
        public float mass { get => m_Mass; set => m_Mass = value > 1e-7f ? value : 1e-7f; }
        public float linearDamping { get; set; }
        public float drag { get => linearDamping; set => linearDamping = value; }
        public float angularDamping { get; set; } = 0.05f;
        public float angularDrag { get => angularDamping; set => angularDamping = value; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        /// <summary>
        /// Both modes are stored only. Each step moves bodies by plain integration and tests
        /// overlaps afterwards, so nothing is interpolated and a fast body can pass through a thin
        /// collider, unlike Unity's Interpolate and Continuous modes.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get; set; } = 50f;
        // Diagonal, in the body's frame; while zero the mass serves as a plain scalar inertia.
        public Vector3 inertiaTensor { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        // Relative to the transform's position, in its rotated frame; by default the centre of the body's solid colliders.
        public Vector3 centerOfMass
        {
            get => centerOfMassSet ? m_CenterOfMass : AutoCenterOfMass();
            set { m_CenterOfMass = value; centerOfMassSet = true; }
        }
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        Vector3 AutoCenterOfMass()
        {
            Vector3 sum = Vector3.zero;
            float total = 0f;
            foreach (var c in gameObject.GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || c.isTrigger || c.attachedRigidbody != this || !c.TryShape(out var s)) continue;
                var size = s.bounds.size;
                float w = MathF.Max(size.x * size.y * size.z, 1e-6f);
                sum += s.center * w;
                total += w;
            }
            return total > 0f ? Quaternion.Inverse(transform.rotation) * (sum / total - transform.position) : Vector3.zero;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: linPerSecond += force / m_Mass; break;
                case ForceMode.Acceleration: linPerSecond += force; break;
                case ForceMode.Impulse: linNow += force / m_Mass; break;
                case ForceMode.VelocityChange: linNow += force; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: angPerSecond += ByInertia(torque); break;
                case ForceMode.Acceleration: angPerSecond += torque; break;
                case ForceMode.Impulse: angNow += ByInertia(torque); break;
                case ForceMode.VelocityChange: angNow += torque; break;
            }
        }
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => linVel + Vector3.Cross(angVel, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));

        public void MovePosition(Vector3 position) => movePosition = position;
        public void MoveRotation(Quaternion rot) => moveRotation = rot;

        Vector3 ByInertia(Vector3 torque)
        {
            var I = inertiaTensor;
            if (I.x <= 0f || I.y <= 0f || I.z <= 0f) return torque / m_Mass;
            var q = transform.rotation;
            var local = Quaternion.Inverse(q) * torque;
            return q * new Vector3(local.x / I.x, local.y / I.y, local.z / I.z);
        }

        internal Vector3 FreezeLinear(Vector3 v)
        {
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            return v;
        }
        Vector3 FreezeAngular(Vector3 w)
        {
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            return w;
        }

        internal void Step(float dt)
        {
            if (movePosition.HasValue) transform.position = movePosition.Value;
            if (moveRotation.HasValue) transform.rotation = moveRotation.Value;
            movePosition = null;
            moveRotation = null;
            if (isKinematic)
            {
                linPerSecond = linNow = angPerSecond = angNow = Vector3.zero;
                return;
            }

            var accel = linPerSecond + (useGravity ? Physics.gravity : Vector3.zero);
            linVel += accel * dt + linNow;
            angVel += angPerSecond * dt + angNow;
            linPerSecond = linNow = angPerSecond = angNow = Vector3.zero;

            linVel *= 1f / (1f + linearDamping * dt);
            angVel *= 1f / (1f + angularDamping * dt);
            if (angVel.magnitude > maxAngularVelocity) angVel = angVel.normalized * maxAngularVelocity;
            linVel = FreezeLinear(linVel);
            angVel = FreezeAngular(angVel);

            if (linVel == Vector3.zero && angVel == Vector3.zero) return;
            var pos = transform.position;
            var rot = transform.rotation;
            var newPos = pos + linVel * dt;
            var newRot = rot;
            float w = angVel.magnitude;
            if (w > 0f)
            {
                // Turns about the centre of mass, which therefore stays put.
                var dq = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angVel / w);
                var com = pos + rot * centerOfMass;
                newPos = com + dq * (pos - com) + linVel * dt;
                newRot = Quaternion.Normalize(dq * rot);
                newPos = pos + FreezeLinear(newPos - pos);
            }
            transform.SetPositionAndRotation(newPos, newRot);
        }
    }

    // ---- joints: they hold their values; a spring joint also pulls its body toward the connected anchor.

    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        internal Rigidbody configuredFor;
        internal bool configured;

        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public Vector3 axis { get; set; } = Vector3.right;
        /// <summary>
        /// Nothing here reads the break limits, so a joint never breaks whatever force it carries.
        /// In Unity a joint whose force or torque exceeds these limits is broken and removed.
        /// </summary>
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        /// <summary>
        /// The contact pass never reads this flag, so jointed bodies keep colliding while it is
        /// false. Unity skips collisions between bodies joined with enableCollision off.
        /// </summary>
        public bool enableCollision { get; set; }
        public float massScale { get; set; } = 1f;
        public float connectedMassScale { get; set; } = 1f;

        internal virtual void Apply(float dt) { }
    }

    /// <summary>
    /// Applies nothing in this stub, so the two bodies move independently, whereas a Unity
    /// FixedJoint holds them locked together.
    /// </summary>
    public class FixedJoint : Joint { }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public float tolerance { get; set; } = 0.025f;

        internal override void Apply(float dt)
        {
            var body = GetComponent<Rigidbody>();
            if (body == null) return;
            Rigidbody other = connectedBody ? connectedBody : null;
            var a = transform.TransformPoint(anchor);
            if (autoConfigureConnectedAnchor && (!configured || !ReferenceEquals(configuredFor, other)))
            {
                // Rests where the anchors meet when the joint is first simulated.
                connectedAnchor = other != null ? other.transform.InverseTransformPoint(a) : a;
                configured = true;
                configuredFor = other;
            }
            var b = other != null ? other.transform.TransformPoint(connectedAnchor) : connectedAnchor;
            var d = b - a;
            float dist = d.magnitude;
            if (dist < 1e-6f) return;
            var dir = d / dist;
            float stretch = dist > maxDistance ? dist - maxDistance : dist < minDistance ? dist - minDistance : 0f;
            if (stretch == 0f) return;
            var vb = other != null ? other.GetPointVelocity(b) : Vector3.zero;
            float closing = Vector3.Dot(vb - body.GetPointVelocity(a), dir);
            var force = dir * (spring * stretch + damper * closing);
            if (!body.isKinematic) body.AddForceAtPosition(force * massScale, a);
            if (other != null && !other.isKinematic) other.AddForceAtPosition(-force * connectedMassScale, b);
        }
    }

    /// <summary>
    /// Holds its settings only. No cloth is simulated here, unlike Unity's Cloth component, which
    /// moves the mesh's vertices each frame.
    /// </summary>
    public class Cloth : Component
    {
        public bool enabled { get; set; } = true;
        public Vector3 externalAcceleration { get; set; }
        public Vector3 randomAcceleration { get; set; }
        public bool useGravity { get; set; } = true;
    }

    // ---- queries, contacts and the step

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // ---- raycasts
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// The hits come sorted nearest first here, because Cast sorts them. Unity does not promise
        /// any order for RaycastAll results.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        // ---- sphere casts: a ray against the shapes grown by the radius; the point is on the collider's surface.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // Hits nearest first; a shape the cast starts inside of is not hit, as in the engine.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || !(maxDistance >= 0f)) return hits;
            var dir = direction / direction.magnitude;
            radius = MathF.Max(radius, 0f);
            foreach (var (c, s) in Candidates(layerMask, q))
            {
                var shape = radius > 0f ? s.Inflated(radius) : s;
                if (!RayShape(shape, origin, dir, maxDistance, out float t, out Vector3 n)) continue;
                hits.Add(new RaycastHit { m_Collider = c, point = origin + dir * t - n * radius, normal = n, distance = t });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // ---- overlaps
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Capsule(position, position, MathF.Max(radius, 0f)), layerMask, queryTriggerInteraction);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (orientation.x == 0f && orientation.y == 0f && orientation.z == 0f && orientation.w == 0f) orientation = Quaternion.identity;
            return Overlap(Shape.Box(center, orientation, Collider.Abs(halfExtents)), layerMask, queryTriggerInteraction);
        }

        static Collider[] Overlap(Shape query, int layerMask, QueryTriggerInteraction q)
        {
            var qb = query.bounds;
            var result = new List<Collider>();
            foreach (var (c, s) in Candidates(layerMask, q))
                if (qb.Intersects(s.bounds) && Penetrate(s, query, out _, out float depth) >= 0f) result.Add(c);
            return result.ToArray();
        }

        // The direction and distance that move A out of B, with both colliders placed at the given poses.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (colliderA == null || colliderB == null || !colliderA.TryShape(positionA, rotationA, out var a) || !colliderB.TryShape(positionB, rotationB, out var b)) return false;
            if (!a.bounds.Intersects(b.bounds) || Penetrate(a, b, out var n, out float depth) <= 0f) return false;
            direction = n;
            distance = depth;
            return true;
        }

        // ---- ignored pairs
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 is null || collider2 is null) return;
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
            => !(collider1 is null) && !(collider2 is null) && ignored.Contains(Key(collider1, collider2));

        static bool InMask(GameObject go, int mask) => (mask & (1 << (go.layer & 31))) != 0;

        static IEnumerable<(Collider, Shape)> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            foreach (Collider c in Engine.FindAll(typeof(Collider), false))
            {
                if (!c.enabled || c.destroyed || !InMask(c.gameObject, layerMask)) continue;
                // UseGlobal acts as Collide here because no global setting exists. Unity resolves
                // UseGlobal through Physics.queriesHitTriggers.
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                if (c.TryShape(out var s)) yield return (c, s);
            }
        }

        // ---- the step: joints, integration, contacts, push-out, then the messages.
        sealed class Live
        {
            public Collider collider;
            public Shape shape;
            public Bounds bounds;
            public Rigidbody body;
            public bool dynamic;
            public Vector3 velocity;   // before the push-out
        }

        sealed class Contact
        {
            public Live a, b;
            public Vector3 normal, point, impulse;
            public float depth;
        }

        static Dictionary<(Collider, Collider, bool), Contact> contacts = new Dictionary<(Collider, Collider, bool), Contact>();

        internal static void Reset()
        {
            ignored.Clear();
            contacts.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        internal static void Simulate(float dt)
        {
            foreach (Joint j in Engine.FindAll(typeof(Joint), false)) j.Apply(dt);
            foreach (Rigidbody rb in Engine.FindAll(typeof(Rigidbody), false))
                if (!rb.destroyed) rb.Step(dt);

            var live = new List<Live>();
            float reach = 0f;
            foreach (Collider c in Engine.FindAll(typeof(Collider), false))
                if (c.enabled && !c.destroyed && c.TryShape(out var s))
                {
                    var l = new Live { collider = c, shape = s, bounds = s.bounds, body = c.attachedRigidbody };
                    l.dynamic = l.body != null && !l.body.isKinematic;
                    l.velocity = l.body != null ? l.body.linearVelocity : Vector3.zero;
                    live.Add(l);
                    reach = MathF.Max(reach, 2f * c.contactOffset);
                }

            // Sweep along x; pairs need a rigidbody on at least one side, as the engine requires. The sort is stable, so
            // colliders elsewhere never change the order in which these pairs are met.
            live = live.OrderBy(l => l.bounds.min.x).ToList();
            var now = new Dictionary<(Collider, Collider, bool), Contact>();
            for (int i = 0; i < live.Count; i++)
            {
                float end = live[i].bounds.max.x + reach;
                for (int k = i + 1; k < live.Count && live[k].bounds.min.x <= end; k++)
                    if (live[i].body != null || live[k].body != null) Detect(live[i], live[k], now);
            }

            Resolve(now.Values.Where(c => !c.a.collider.isTrigger && !c.b.collider.isTrigger && c.depth > 0f));

            var previous = contacts;
            contacts = now;
            foreach (var pair in now)
                Notify(pair.Value, pair.Key.Item3, previous.ContainsKey(pair.Key) ? "Stay" : "Enter");
            foreach (var pair in previous)
                if (!now.ContainsKey(pair.Key)) Notify(pair.Value, pair.Key.Item3, "Exit");

            ignored.RemoveWhere(p => p.Item1.destroyed || p.Item2.destroyed);
        }

        static void Detect(Live a, Live b, Dictionary<(Collider, Collider, bool), Contact> now)
        {
            if (a.body != null && ReferenceEquals(a.body, b.body)) return;
            bool trigger = a.collider.isTrigger || b.collider.isTrigger;
            if (!trigger && !a.dynamic && !b.dynamic) return;
            float tolerance = trigger ? 0f : a.collider.contactOffset + b.collider.contactOffset;
            var grown = a.bounds;
            grown.Expand(tolerance * 2f);
            if (!grown.Intersects(b.bounds) || ignored.Contains(Key(a.collider, b.collider))) return;
            float depth = Penetrate(a.shape, b.shape, out var n);
            if (trigger ? depth <= 0f : depth < -tolerance) return;
            if (a.collider.GetInstanceID() > b.collider.GetInstanceID()) { (a, b) = (b, a); n = -n; }
            var point = b.shape.Closest(a.shape.Closest(b.shape.center));
            now[(a.collider, b.collider, trigger)] = new Contact { a = a, b = b, normal = n, depth = depth, point = point };
        }

        // Each moving body is pushed out along the least-penetration axis and loses its speed into the surface.
        // A few passes with fresh poses settle stacks; contacts with static colliders go last, so floors hold.
        static void Resolve(IEnumerable<Contact> touching)
        {
            var list = touching.OrderBy(c => c.a.body == null || c.b.body == null ? 1 : 0).ToList();
            for (int pass = 0; pass < 4 && list.Count > 0; pass++)
            {
                var corrections = new Dictionary<Rigidbody, Vector3>();
                foreach (var c in list)
                {
                    float wa = c.a.dynamic ? 1f / c.a.body.mass : 0f, wb = c.b.dynamic ? 1f / c.b.body.mass : 0f;
                    if (wa + wb <= 0f) continue;
                    var n = c.normal;
                    float depth = c.depth;
                    if (pass > 0)
                    {
                        if (!c.a.collider.TryShape(out var sa) || !c.b.collider.TryShape(out var sb)) continue;
                        depth = Penetrate(sa, sb, out n);
                        if (depth <= 0f) continue;
                    }
                    if (wa > 0f) Push(corrections, c.a.body, n, depth * wa / (wa + wb));
                    if (wb > 0f) Push(corrections, c.b.body, -n, depth * wb / (wa + wb));
                    var va = c.a.body != null ? c.a.body.linearVelocity : Vector3.zero;
                    var vb = c.b.body != null ? c.b.body.linearVelocity : Vector3.zero;
                    float closing = Vector3.Dot(va - vb, n);
                    if (closing >= 0f) continue;
                    // Only the linear velocity along the normal changes, so a contact gives no
                    // friction and no spin. Unity's solver also applies friction from the
                    // colliders' physic materials and turns the bodies about their centres of
                    // mass.
                    float j = -closing / (wa + wb);
                    if (wa > 0f) c.a.body.linearVelocity = c.a.body.FreezeLinear(va + n * (j * wa));
                    if (wb > 0f) c.b.body.linearVelocity = c.b.body.FreezeLinear(vb - n * (j * wb));
                    c.impulse += n * j;
                }
                foreach (var pair in corrections)
                    pair.Key.transform.position += pair.Key.FreezeLinear(pair.Value);
            }
        }

        // Adds only what the body's correction does not already cover along that direction.
        static void Push(Dictionary<Rigidbody, Vector3> corrections, Rigidbody body, Vector3 n, float amount)
        {
            corrections.TryGetValue(body, out var corr);
            float along = Vector3.Dot(corr, n);
            if (along < amount) corrections[body] = corr + n * (amount - along);
        }

        static void Notify(Contact c, bool trigger, string phase)
        {
            if (trigger)
            {
                Send(c.a.collider, "OnTrigger" + phase, c.b.collider);
                Send(c.b.collider, "OnTrigger" + phase, c.a.collider);
                return;
            }
            Vector3 va = c.a.velocity, vb = c.b.velocity;
            bool exit = phase == "Exit";
            // A single point is reported for each pair here, while Unity may report several
            // contact points for one collision.
            ContactPoint[] Points(Collider self, Collider other, Vector3 normal) => exit ? null : new[]
            {
                new ContactPoint { m_This = self, m_Other = other, point = c.point, normal = normal, separation = -c.depth, impulse = normal * Vector3.Dot(c.impulse, normal) }
            };
            Send(c.a.collider, "OnCollision" + phase, new Collision(c.b.collider, vb - va, c.impulse, Points(c.a.collider, c.b.collider, c.normal)));
            Send(c.b.collider, "OnCollision" + phase, new Collision(c.a.collider, va - vb, -c.impulse, Points(c.b.collider, c.a.collider, -c.normal)));
        }

        // To the collider's object, and to its rigidbody's object when that is a parent.
        static void Send(Collider self, string message, object arg)
        {
            if (self.destroyed) return;
            var go = self.gameObject;
            Engine.SendToObject(go, message, arg);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != go) Engine.SendToObject(rb.gameObject, message, arg);
        }

        // ---- shapes
        internal struct Shape
        {
            public bool box;
            public Vector3 center;
            public Vector3 a0, a1, a2, half;   // box: unit axes and half extents
            public Vector3 p0, p1;             // capsule: the segment (a point for a sphere)
            public float radius;

            public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half) => new Shape
            {
                box = true, center = center, half = half,
                a0 = rotation * Vector3.right, a1 = rotation * Vector3.up, a2 = rotation * Vector3.forward
            };
            public static Shape Capsule(Vector3 p0, Vector3 p1, float radius)
                => new Shape { center = (p0 + p1) * 0.5f, p0 = p0, p1 = p1, radius = radius };

            public Vector3 Axis(int i) => i == 0 ? a0 : i == 1 ? a1 : a2;

            public Shape Inflated(float r)
            {
                var s = this;
                if (box) s.half += new Vector3(r, r, r);
                else s.radius += r;
                return s;
            }

            public Bounds bounds
            {
                get
                {
                    if (!box)
                    {
                        var b = new Bounds(p0, Vector3.zero);
                        b.Encapsulate(p1);
                        b.Expand(radius * 2f);
                        return b;
                    }
                    var e = Collider.Abs(a0) * half.x + Collider.Abs(a1) * half.y + Collider.Abs(a2) * half.z;
                    return new Bounds(center, e * 2f);
                }
            }

            // The nearest point of the solid: the point itself when inside.
            public Vector3 Closest(Vector3 p)
            {
                if (box) return BoxClosest(p);
                var s = SegmentClosest(p0, p1, p);
                var d = p - s;
                float m = d.magnitude;
                return m <= radius ? p : s + d * (radius / m);
            }

            public Vector3 BoxClosest(Vector3 p)
            {
                var d = p - center;
                var r = center;
                for (int i = 0; i < 3; i++)
                {
                    var ax = Axis(i);
                    r += ax * Mathf.Clamp(Vector3.Dot(d, ax), -half[i], half[i]);
                }
                return r;
            }

            public bool Contains(Vector3 p)
            {
                if (!box) return (SegmentClosest(p0, p1, p) - p).sqrMagnitude <= radius * radius;
                var d = p - center;
                for (int i = 0; i < 3; i++)
                    if (MathF.Abs(Vector3.Dot(d, Axis(i))) > half[i]) return false;
                return true;
            }
        }

        static Vector3 SegmentClosest(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        // ---- ray against a shape; false when the ray starts inside.
        internal static bool RayShape(in Shape s, Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            if (s.Contains(o)) return false;
            bool hit = s.box ? RayBox(s, o, d, out t, out normal) : RayCapsule(s, o, d, out t, out normal);
            return hit && t >= 0f && t <= maxDistance;
        }

        static bool RayBox(in Shape s, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            float sign = 1f;
            var rel = o - s.center;
            for (int i = 0; i < 3; i++)
            {
                var ax = s.Axis(i);
                float ol = Vector3.Dot(rel, ax), dl = Vector3.Dot(d, ax), h = s.half[i];
                if (MathF.Abs(dl) < 1e-9f)
                {
                    if (MathF.Abs(ol) > h) return false;
                    continue;
                }
                float t1 = (-h - ol) / dl, t2 = (h - ol) / dl;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; axis = i; sign = dl > 0f ? -1f : 1f; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMin < 0f) return false;
            t = tMin;
            normal = s.Axis(axis) * sign;
            return true;
        }

        static bool RayCapsule(in Shape s, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            var axis = s.p1 - s.p0;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                // The side of the cylinder between the end spheres.
                var u = axis / len;
                var m = o - s.p0;
                var dp = d - u * Vector3.Dot(d, u);
                var mp = m - u * Vector3.Dot(m, u);
                float a = dp.sqrMagnitude, b = Vector3.Dot(mp, dp), c = mp.sqrMagnitude - s.radius * s.radius;
                float disc = b * b - a * c;
                if (a > 1e-12f && disc >= 0f)
                {
                    float tc = (-b - MathF.Sqrt(disc)) / a;
                    float along = Vector3.Dot(m + d * tc, u);
                    if (tc >= 0f && along >= 0f && along <= len) t = tc;
                }
            }
            RaySphere(s.p0, s.radius, o, d, ref t);
            if (len > 1e-6f) RaySphere(s.p1, s.radius, o, d, ref t);
            if (float.IsPositiveInfinity(t)) { normal = Vector3.zero; return false; }
            var p = o + d * t;
            normal = (p - SegmentClosest(s.p0, s.p1, p)).normalized;
            return true;
        }

        static void RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, ref float t)
        {
            var m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            float disc = b * b - cc;
            if (disc < 0f) return;
            float ts = -b - MathF.Sqrt(disc);
            if (ts >= 0f && ts < t) t = ts;
        }

        // ---- shape against shape: how far A sinks into B (negative: apart by at least that much),
        // and the unit direction that moves A out of B.
        internal static float Penetrate(in Shape a, in Shape b, out Vector3 normal)
        {
            Penetrate(a, b, out normal, out float depth);
            return depth;
        }

        static float Penetrate(in Shape a, in Shape b, out Vector3 normal, out float depth)
        {
            if (!a.box && !b.box) CapsuleCapsule(a, b, out normal, out depth);
            else if (!a.box) CapsuleBox(a, b, out normal, out depth);
            else if (!b.box) { CapsuleBox(b, a, out normal, out depth); normal = -normal; }
            else BoxBox(a, b, out normal, out depth);
            return depth;
        }

        static void CapsuleCapsule(in Shape a, in Shape b, out Vector3 normal, out float depth)
        {
            ClosestSegmentSegment(a.p0, a.p1, b.p0, b.p1, out var ca, out var cb);
            var d = ca - cb;
            float dist = d.magnitude;
            depth = a.radius + b.radius - dist;
            normal = dist > 1e-6f ? d / dist : Fallback(a.center - b.center);
        }

        static void CapsuleBox(in Shape cap, in Shape box, out Vector3 normal, out float depth)
        {
            // The segment's point nearest the box, by a search on the segment (the distance is convex along it).
            var seg = cap.p1 - cap.p0;
            float lo = 0f, hi = 1f;
            if (seg.sqrMagnitude > 1e-12f)
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    var q1 = cap.p0 + seg * m1;
                    var q2 = cap.p0 + seg * m2;
                    if ((q1 - box.BoxClosest(q1)).sqrMagnitude <= (q2 - box.BoxClosest(q2)).sqrMagnitude) hi = m2; else lo = m1;
                }
            var p = cap.p0 + seg * ((lo + hi) * 0.5f);
            var q = box.BoxClosest(p);
            var d = p - q;
            float dist = d.magnitude;
            if (dist > 1e-5f)
            {
                normal = d / dist;
                depth = cap.radius - dist;
                return;
            }
            // The segment reaches into the box: separating axes.
            normal = Vector3.up;
            depth = float.PositiveInfinity;
            var u = seg.sqrMagnitude > 1e-12f ? seg.normalized : Vector3.zero;
            for (int i = 0; i < 6; i++)
            {
                var L = i < 3 ? box.Axis(i) : Vector3.Cross(box.Axis(i - 3), u);
                if (L.sqrMagnitude < 1e-6f) continue;
                L = L.normalized;
                float cb = Vector3.Dot(box.center, L);
                float rb = BoxRadius(box, L);
                float e0 = Vector3.Dot(cap.p0, L), e1 = Vector3.Dot(cap.p1, L);
                float capMin = MathF.Min(e0, e1) - cap.radius, capMax = MathF.Max(e0, e1) + cap.radius;
                Separate(cb + rb - capMin, capMax - (cb - rb), L, i >= 3 ? 1e-4f : 0f, ref normal, ref depth);
            }
        }

        static void BoxBox(in Shape a, in Shape b, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            depth = float.PositiveInfinity;
            for (int i = 0; i < 15; i++)
            {
                Vector3 L = i < 3 ? a.Axis(i) : i < 6 ? b.Axis(i - 3) : Vector3.Cross(a.Axis((i - 6) / 3), b.Axis((i - 6) % 3));
                if (L.sqrMagnitude < 1e-6f) continue;
                L = L.normalized;
                float ca = Vector3.Dot(a.center, L), cb = Vector3.Dot(b.center, L);
                float ra = BoxRadius(a, L), rb = BoxRadius(b, L);
                Separate((cb + rb) - (ca - ra), (ca + ra) - (cb - rb), L, i >= 6 ? 1e-4f : 0f, ref normal, ref depth);
            }
        }

        static float BoxRadius(in Shape s, Vector3 L)
            => s.half.x * MathF.Abs(Vector3.Dot(s.a0, L)) + s.half.y * MathF.Abs(Vector3.Dot(s.a1, L)) + s.half.z * MathF.Abs(Vector3.Dot(s.a2, L));

        // Keeps the smallest move out along an axis: +L by up, or -L by down; a bias favours face axes in ties.
        static void Separate(float up, float down, Vector3 L, float bias, ref Vector3 normal, ref float depth)
        {
            float amount = MathF.Min(up, down);
            if (amount + bias < depth)
            {
                depth = amount;
                normal = up <= down ? L : -L;
            }
        }

        static Vector3 Fallback(Vector3 d) => d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up;

        static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f) { s = t = 0f; }
            else if (a <= 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }
    }
}
