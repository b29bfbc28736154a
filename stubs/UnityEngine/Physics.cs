// Stand-in for Unity's physics and camera (Collider, BoxCollider, CharacterController, Rigidbody, Collision, Camera):
// axis-aligned bounds, trigger and collision messages from plain overlap each fixed step, gravity; a top-down camera
// mapping screen points to the ground plane y=0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>
        /// Only a Rigidbody on this same GameObject counts here; Unity's attachedRigidbody also
        /// finds one on a parent.
        /// </summary>
        internal Rigidbody attachedRigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

        // World bounds of a local box.
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Quaternion r = t.rotation;
            Vector3 e = Vector3.Scale(t.lossyScale, size) * 0.5f;
            Vector3 ax = r * new Vector3(e.x, 0, 0), ay = r * new Vector3(0, e.y, 0), az = r * new Vector3(0, 0, e.z);
            Vector3 ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(t.TransformPoint(center), ext * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return WorldBox(center, size); } }
    }

    public class CharacterController : Collider
    {
        /// <summary>
        /// Always a box of Unity's default height of 2 and radius of 0.5, scaled by the transform,
        /// instead of a capsule whose size can be set.
        /// </summary>
        public override Bounds bounds { get { return WorldBox(Vector3.zero, new Vector3(1f, 2f, 1f)); } }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
    }

    public class Collision
    {
        internal Collider m_Collider;
    }

    static class Physics
    {
        static readonly Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        static HashSet<(Collider, Collider)> s_Triggers = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> s_Contacts = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Host.AllObjects)
                if (go.activeInHierarchy)
                    foreach (Component c in go.m_Components)
                        if (c is Collider col && col.enabled && Object.Alive(col)) list.Add(col);
            return list;
        }

        internal static void Clear()
        {
            s_Triggers.Clear();
            s_Contacts.Clear();
        }

        internal static void Step(float dt)
        {
            foreach (GameObject go in Host.AllObjects)
            {
                Rigidbody rb = go.activeInHierarchy ? go.GetComponent<Rigidbody>() : null;
                if (rb == null) continue;
                if (rb.useGravity) rb.velocity += s_Gravity * dt;
                rb.transform.position += rb.velocity * dt;
            }
            List<Collider> all = Colliders();
            var bounds = new Bounds[all.Count];
            var bodies = new Rigidbody[all.Count];
            for (int i = 0; i < all.Count; i++) { bounds[i] = all[i].bounds; bodies[i] = all[i].attachedRigidbody; }
            var triggers = new HashSet<(Collider, Collider)>();
            var contacts = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                // A trigger with no Rigidbody on either side still fires here, against any
                // collider; Unity sends trigger messages only when at least one of the pair has a
                // Rigidbody or CharacterController.
                if (!all[i].isTrigger && bodies[i] == null) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    if (i == j || all[i].gameObject == all[j].gameObject || !bounds[i].Intersects(bounds[j])) continue;
                    var key = all[i].m_InstanceID < all[j].m_InstanceID ? (all[i], all[j]) : (all[j], all[i]);
                    if (all[i].isTrigger || all[j].isTrigger) triggers.Add(key);
                    else contacts.Add(key);
                }
            }
            foreach (var p in triggers)
                if (!s_Triggers.Contains(p)) Pair(p, "OnTriggerEnter", false);
            foreach (var p in s_Triggers)
                if (!triggers.Contains(p) && Live(p.Item1) && Live(p.Item2)) Pair(p, "OnTriggerExit", false);
            // Contacts send only OnCollisionEnter, with no OnCollisionStay or OnCollisionExit, and
            // bodies are not pushed apart, unlike Unity.
            foreach (var p in contacts)
                if (!s_Contacts.Contains(p)) Pair(p, "OnCollisionEnter", true);
            s_Triggers = triggers;
            s_Contacts = contacts;
        }

        static bool Live(Collider c) { return Object.Alive(c) && c.enabled && c.gameObject.activeInHierarchy; }

        static void Pair((Collider, Collider) p, string message, bool collision)
        {
            Send(p.Item1, p.Item2, message, collision);
            Send(p.Item2, p.Item1, message, collision);
        }

        static void Send(Collider self, Collider other, string message, bool collision)
        {
            if (!Live(self) || !Live(other)) return;
            object arg = collision ? new Collision { m_Collider = other } : (object)other;
            foreach (Component c in self.gameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && Object.Alive(mb) && mb.m_Awoken) Messages.Send(mb, message, arg, 1);
        }
    }

    // Top-down camera: screen x/y map to world x/z around the camera's position, orthographicSize world units
    // covering half the screen height; rays go straight down from the camera's height.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Host.s_Objects)
                    if (go.tag == "MainCamera" && Object.Alive(go))
                    {
                        Camera c = go.GetComponent<Camera>();
                        if (c != null && c.isActiveAndEnabled) return c;
                    }
                return null;
            }
        }
        public int eventMask { get; set; } = -1;
        public float orthographicSize { get; set; } = 5f;

        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }
        float Height { get { float y = transform.position.y; return y > 0f ? y : 100f; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3(c.x + (position.x - Screen.width * 0.5f) * k, Height - position.z, c.z + (position.y - Screen.height * 0.5f) * k);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3(Screen.width * 0.5f + (position.x - c.x) / k, Screen.height * 0.5f + (position.z - c.z) / k, Height - position.y);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.down);
        }
    }
}
