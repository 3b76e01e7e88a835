// A stand-in for the Unity engine: the camera, colliders, rigidbodies, raycasts and the trigger and mouse messages.
// Not a physics engine: bodies fall, turn and come to rest lying flat; colliders are boxes (as their world bounds) and spheres.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A fixed view looking straight down from y = 10: the world origin is at the centre of the screen and a
    /// world unit is 1000 pixels (screen x is world x, screen y is world z); rays from the screen point straight down.</summary>
    public class Camera : Behaviour
    {
        const float height = 10f;
        const float pixelsPerUnit = 1000f;

        public static Camera main
        {
            get
            {
                foreach (Component c in SceneRunner.ActiveComponents())
                {
                    if (c is Camera camera && camera.enabled && camera.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (position.x - Screen.width / 2f) / pixelsPerUnit;
            float z = (position.y - Screen.height / 2f) / pixelsPerUnit;
            return new Ray(new Vector3(x, height, z), Vector3.down);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelsPerUnit + Screen.width / 2f, position.z * pixelsPerUnit + Screen.height / 2f, height - position.y);
        }
    }

    public struct LayerMask
    {
        int mask;

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public enum ForceMode { Impulse = 1 }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

    public class Collider : Component
    {
        [SerializeField]
        bool enabledValue = true;

        public bool isTrigger;

        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // The world box this collider takes up.
        internal virtual void Bounds(out Vector3 min, out Vector3 max)
        {
            min = max = transform.position;
        }

        // Where a ray first meets the collider, if it does.
        internal virtual bool Raycast(Ray ray, out float distance)
        {
            Bounds(out Vector3 min, out Vector3 max);
            // A ray that starts inside the box hits it at distance 0 here, whereas Unity's
            // Physics.Raycast does not report a collider the ray starts inside.
            float near = 0, far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                {
                    return false;
                }
            }
            distance = near;
            return true;
        }

        internal virtual bool Overlaps(Collider other)
        {
            if (other is SphereCollider)
            {
                return other.Overlaps(this);
            }
            Bounds(out Vector3 aMin, out Vector3 aMax);
            other.Bounds(out Vector3 bMin, out Vector3 bMax);
            return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Raycasts and overlaps here use this axis-aligned world box, so a rotated box is hit
        /// anywhere in its enlarged bounds rather than only on its own faces as in Unity.
        /// </summary>
        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 half = Vector3.Scale(size, transform.lossyScale) / 2;
            Quaternion r = transform.rotation;
            Vector3 ax = r * new Vector3(half.x, 0, 0), ay = r * new Vector3(0, half.y, 0), az = r * new Vector3(0, 0, half.z);
            Vector3 extent = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            Vector3 c = transform.TransformPoint(center);
            min = c - extent;
            max = c + extent;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 r = Vector3.one * WorldRadius;
            min = WorldCenter - r;
            max = WorldCenter + r;
        }

        internal override bool Raycast(Ray ray, out float distance)
        {
            Vector3 toCenter = WorldCenter - ray.origin;
            float along = Vector3.Dot(toCenter, ray.direction);
            float gap = toCenter.sqrMagnitude - along * along, r = WorldRadius;
            distance = 0;
            if (gap > r * r)
            {
                return false;
            }
            distance = along - (float)Math.Sqrt(r * r - gap);
            // From inside the sphere the hit falls back to the far side, where the ray leaves it;
            // Unity reports no hit for a collider the ray starts inside.
            if (distance < 0)
            {
                distance = along + (float)Math.Sqrt(r * r - gap);
            }
            return distance >= 0;
        }

        internal override bool Overlaps(Collider other)
        {
            float r = WorldRadius;
            if (other is SphereCollider sphere)
            {
                float both = r + sphere.WorldRadius;
                return (WorldCenter - sphere.WorldCenter).sqrMagnitude <= both * both;
            }
            other.Bounds(out Vector3 min, out Vector3 max);
            Vector3 c = WorldCenter;
            Vector3 nearest = new Vector3(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y), Mathf.Clamp(c.z, min.z, max.z));
            return (nearest - c).sqrMagnitude <= r * r;
        }
    }

    /// <summary>A body that falls under gravity, moves and turns with the forces and torques added to it (a torque
    /// impulse turns it by torque / mass radians a second), and comes to rest lying flat, face up or face down, on the
    /// floor at y = 0 or on the bodies below it. When a script moves its transform the body starts again from rest.</summary>
    public class Rigidbody : Component
    {
        /// <summary>
        /// Mass is fixed at 1 here, while Unity's Rigidbody has a settable mass that is 1 by
        /// default.
        /// </summary>
        const float mass = 1;

        public RigidbodyConstraints constraints;

        Vector3 velocity;
        Vector3 angularVelocity;

        Vector3 lastPosition;
        Quaternion lastRotation;
        bool stepped;

        /// <summary>
        /// The mode is ignored, so every force changes the velocity at once by force / mass, as
        /// ForceMode.Impulse does in Unity; Unity's ForceMode.Force, by contrast, scales the force
        /// by the time step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += force / mass;
        }

        /// <summary>
        /// The mode is ignored, and the torque is divided only by the fixed mass; Unity divides a
        /// torque impulse by the body's inertia tensor, so turn rates differ from Unity's.
        /// </summary>
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode)
        {
            Vector3 world = transform.rotation * new Vector3(x, y, z);
            angularVelocity += world / mass;
        }

        internal void Integrate(List<Rigidbody> bodies)
        {
            Transform t = transform;
            if (stepped && (!t.position.Equals(lastPosition) || !t.rotation.Equals(lastRotation)))
            {
                velocity = Vector3.zero;
            }
            velocity += new Vector3(0, -9.81f, 0) * Time.deltaTime;
            if ((constraints & RigidbodyConstraints.FreezeRotation) != 0)
            {
                angularVelocity = Vector3.zero;
            }
            float floor = Support(bodies);
            Vector3 position = t.position + velocity * Time.deltaTime;
            if (angularVelocity.sqrMagnitude > 0)
            {
                float angle = angularVelocity.magnitude * Time.deltaTime * Mathf.Rad2Deg;
                t.rotation = Quaternion.AngleAxis(angle, angularVelocity) * t.rotation;
            }
            if (position.y <= floor && velocity.y <= 0)
            {
                position.y = floor;
                velocity = Vector3.zero;
                angularVelocity = Vector3.zero;
                Vector3 up = t.up;
                t.rotation = Quaternion.FromToRotation(up, up.y >= 0 ? Vector3.up : Vector3.down) * t.rotation;
            }
            t.position = position;
            Remember();
        }

        void Remember()
        {
            stepped = true;
            lastPosition = transform.position;
            lastRotation = transform.rotation;
        }

        // The height its centre rests at when lying flat: on the floor, or on the highest body below it.
        float Support(List<Rigidbody> bodies)
        {
            BoxCollider own = GetComponent<BoxCollider>();
            float half = own == null ? 0 : Math.Abs(own.size.y * transform.lossyScale.y) / 2;
            Vector3 min = transform.position, max = transform.position;
            if (own != null)
            {
                own.Bounds(out min, out max);
            }
            float bottom = transform.position.y - half, top = 0;
            foreach (Rigidbody other in bodies)
            {
                Collider c = other.GetComponent<Collider>();
                if (other == this || c == null || !c.enabled || c.isTrigger)
                {
                    continue;
                }
                c.Bounds(out Vector3 oMin, out Vector3 oMax);
                if (oMax.y <= bottom + 1e-4f && oMax.y > top && oMin.x < max.x && oMax.x > min.x && oMin.z < max.z && oMax.z > min.z)
                {
                    top = oMax.y;
                }
            }
            return top + half;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static GameObject mouseDown;

        internal static void Reset()
        {
            touching.Clear();
            mouseDown = null;
        }

        static List<Collider> Colliders()
        {
            List<Collider> found = new List<Collider>();
            foreach (Component c in SceneRunner.ActiveComponents())
            {
                if (c is Collider collider && collider.enabled)
                {
                    found.Add(collider);
                }
            }
            return found;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }

        // The nearest hit; triggers are hit too, as Unity's default is.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit hit in RaycastAll(ray, maxDistance, layerMask))
            {
                if (!found || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers); }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out float distance) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = c, distance = distance });
                }
            }
            return hits.ToArray();
        }

        // The physics step: bodies move (lowest first, so a stack settles from the bottom), then the trigger messages.
        internal static void Simulate()
        {
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (Component c in SceneRunner.ActiveComponents())
            {
                if (c is Rigidbody rb)
                {
                    bodies.Add(rb);
                }
            }
            bodies.Sort((a, b) => a.transform.position.y.CompareTo(b.transform.position.y));
            foreach (Rigidbody rb in bodies)
            {
                rb.Integrate(bodies);
            }

            // A trigger pair needs a trigger on one side and a rigidbody on at least one side, as in Unity.
            List<Collider> colliders = Colliders();
            // Only trigger messages are produced: no OnCollisionEnter, OnCollisionStay or
            // OnCollisionExit is sent, unlike Unity.
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && (a.attachedRigidbody != null || b.attachedRigidbody != null)
                        && a.gameObject != b.gameObject && a.Overlaps(b))
                    {
                        now.Add((a, b));
                    }
                }
            }
            foreach ((Collider a, Collider b) in new List<(Collider, Collider)>(touching))
            {
                if (!now.Contains((a, b)))
                {
                    Pair(a, b, "OnTriggerExit");
                }
            }
            foreach ((Collider a, Collider b) in now)
            {
                Pair(a, b, touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Pair(Collider a, Collider b, string message)
        {
            if (a != null && b != null)
            {
                SceneRunner.Send(a.gameObject, message, b);
                SceneRunner.Send(b.gameObject, message, a);
            }
        }

        // OnMouseOver on the nearest non-trigger collider under the mouse; OnMouseDrag and OnMouseUp (left button) on
        // the one that got the press.
        internal static void SendMouseEvents()
        {
            Camera camera = Camera.main;
            GameObject over = null;
            if (camera != null)
            {
                Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                float nearest = float.MaxValue;
                foreach (Collider c in Colliders())
                {
                    // Trigger colliders are skipped here; in Unity, mouse messages reach triggers
                    // while Physics.queriesHitTriggers is true, which is its default.
                    if (!c.isTrigger && c.gameObject.layer != 2 && c.Raycast(ray, out float distance) && distance < nearest)
                    {
                        nearest = distance;
                        over = c.gameObject;
                    }
                }
            }
            // The press only records the object: OnMouseDown, OnMouseEnter, OnMouseExit and
            // OnMouseUpAsButton are never sent, although Unity sends all of them.
            if (Input.GetMouseButtonDown(0))
            {
                mouseDown = over;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                Send(mouseDown, "OnMouseUp");
                mouseDown = null;
            }
            else if (Input.GetMouseButton(0))
            {
                Send(mouseDown, "OnMouseDrag");
            }
            Send(over, "OnMouseOver");
        }

        static void Send(GameObject go, string message)
        {
            if (go != null)
            {
                SceneRunner.Send(go, message, null);
            }
        }
    }
}
