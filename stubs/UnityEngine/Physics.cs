// Stand-in for Unity's physics (Physics, Rigidbody, colliders, Collision, RaycastHit, Bounds):
// plain gravity and forces, contacts and resting contacts by collider bounds, raycasts against mesh colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.extents = size * 0.5f;
        }

        public Vector3 size { get { return this.extents * 2f; } }
        public Vector3 min { get { return this.center - this.extents; } }
        public Vector3 max { get { return this.center + this.extents; } }

        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 a = this.min, b = this.max;
            return new Vector3(Mathf.Clamp(point.x, a.x, b.x), Mathf.Clamp(point.y, a.y, b.y), Mathf.Clamp(point.z, a.z, b.z));
        }

        internal static Bounds Around(Vector3[] points)
        {
            Vector3 a = points[0], b = points[0];
            foreach (var p in points)
            {
                a = new Vector3(Mathf.Min(a.x, p.x), Mathf.Min(a.y, p.y), Mathf.Min(a.z, p.z));
                b = new Vector3(Mathf.Max(b.x, p.x), Mathf.Max(b.y, p.y), Mathf.Max(b.z, p.z));
            }
            return new Bounds((a + b) * 0.5f, b - a);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        internal bool moved;

        public void AddForce(Vector3 force)
        {
            if (!this.isKinematic)
            {
                // The velocity changes at once here, while Unity holds the force until the next
                // physics step, so velocity read right after the call is still the old one there.
                this.velocity += force / this.mass * Time.fixedDeltaTime;
            }
        }

        public void MovePosition(Vector3 position)
        {
            // The body jumps to the position now, while Unity moves it during the next physics
            // step.
            this.transform.position = position;
            this.moved = true;
        }

        // Falls off linearly to nothing at the radius; the upwards modifier lowers the point the
        // push comes from, so bodies are flung upwards.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f)
        {
            float distance = Vector3.Distance(this.transform.position, explosionPosition);
            // A radius of zero gives no push here to any body away from the centre, while Unity
            // applies the full force at any distance in that case.
            if (distance > explosionRadius)
            {
                return;
            }
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            this.AddForce((this.transform.position - from).normalized * (explosionForce * (1f - distance / explosionRadius)));
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        public Rigidbody attachedRigidbody { get { return this.GetComponentInParent<Rigidbody>(); } }

        public Bounds bounds { get { return Bounds.Around(this.WorldPoints()); } }

        internal abstract Vector3[] WorldPoints();
    }

    public class BoxCollider : Collider
    {
        /// <summary>
        /// The box is always centred on the transform here, because this stub lacks the center
        /// offset that Unity's BoxCollider has.
        /// </summary>
        public Vector3 size = Vector3.one;

        internal override Vector3[] WorldPoints()
        {
            var points = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                points[i] = this.transform.TransformPoint(Vector3.Scale(corner, this.size));
            }
            return points;
        }
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// The sphere has no center offset either and always sits on the transform's position.
        /// </summary>
        public float radius = 0.5f;

        internal override Vector3[] WorldPoints()
        {
            Vector3 c = this.transform.position;
            float r = 0f;
            foreach (var axis in new[] { Vector3.right, Vector3.up, Vector3.forward })
            {
                r = Mathf.Max(r, (this.transform.TransformPoint(axis * this.radius) - c).magnitude);
            }
            return new Vector3[] { c - Vector3.one * r, c + Vector3.one * r };
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override Vector3[] WorldPoints()
        {
            var vertices = this.sharedMesh.vertices;
            var points = new Vector3[vertices.Length];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = this.transform.TransformPoint(vertices[i]);
            }
            return points;
        }

        // Front faces only: a triangle is hit when the ray runs against its normal
        // Cross(v1 - v0, v2 - v0). The nearest hit is kept.
        internal bool Cast(Vector3 origin, Vector3 direction, out Vector3 point)
        {
            var v = this.WorldPoints();
            var t = this.sharedMesh.triangles;
            float distance = float.PositiveInfinity;
            point = Vector3.zero;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
                Vector3 n = Vector3.Cross(e1, e2);
                if (Vector3.Dot(direction, n) >= 0f)
                {
                    continue;
                }
                Vector3 p = Vector3.Cross(direction, e2), s = origin - a, q = Vector3.Cross(s, e1);
                float det = Vector3.Dot(e1, p);
                float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(direction, q) / det;
                if (u < -1e-3f || w < -1e-3f || u + w > 1.001f)
                {
                    continue;
                }
                // The point is taken on the face, which stays exact for rays from far away.
                Vector3 hit = a + e1 * u + e2 * w;
                float along = Vector3.Dot(hit - origin, direction);
                if (along >= 0f && along < distance)
                {
                    distance = along;
                    point = hit;
                }
            }
            return distance < float.PositiveInfinity;
        }
    }

    public class Collision
    {
        internal Collision(Collider other)
        {
            this.collider = other;
        }

        public Collider collider { get; private set; }
        public GameObject gameObject { get { return this.collider.gameObject; } }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    public static class Physics
    {
        private class Shape
        {
            public Collider collider;
            public Transform root;
            public Rigidbody body;
            public float[] lo, hi;

            public void Measure()
            {
                Bounds b = this.collider.bounds;
                this.lo = new[] { b.min.x, b.min.y, b.min.z };
                this.hi = new[] { b.max.x, b.max.y, b.max.z };
            }

            // Negative when apart along the axis, 0 when touching.
            public float Overlap(Shape other, int axis)
            {
                return Mathf.Min(this.hi[axis], other.hi[axis]) - Mathf.Max(this.lo[axis], other.lo[axis]);
            }

            public bool Touches(Shape other)
            {
                return this.Overlap(other, 0) >= 0f && this.Overlap(other, 1) >= 0f && this.Overlap(other, 2) >= 0f;
            }
        }

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static HashSet<KeyValuePair<Collider, Collider>> contacts = new HashSet<KeyValuePair<Collider, Collider>>();

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var found = new List<Collider>();
            foreach (var c in Live())
            {
                // The test uses the collider's axis-aligned bounds, so the corners of a sphere's
                // box count too, while Unity tests the collider's real shape.
                if (Vector3.Distance(c.bounds.ClosestPoint(position), position) <= radius)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        // Mesh colliders only (BlockTarget, the one caller, keeps no other hit), each once, at its nearest hit.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Live())
            {
                var mesh = c as MeshCollider;
                Vector3 point;
                if (mesh != null && mesh.Cast(origin, direction, out point) && Vector3.Distance(origin, point) <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = c, point = point });
                }
            }
            return hits.ToArray();
        }

        // One fixed step: free bodies move; new contacts of moving bodies' colliders send
        // OnCollisionEnter to both objects, whose bodies still have the velocity they came with;
        // then a free body inside a collider of a tree without free bodies is pushed out along
        // the axis of least overlap.
        internal static void Simulate(float dt)
        {
            var bodies = Object.FindObjectsOfType<Rigidbody>();
            var dynamicRoots = new HashSet<Transform>();
            var free = new HashSet<Rigidbody>();
            foreach (var body in bodies)
            {
                if (body.isKinematic)
                {
                    continue;
                }
                dynamicRoots.Add(body.transform.root);
                if (Carried(body))
                {
                    continue;
                }
                free.Add(body);
                body.velocity += gravity * dt;
                body.transform.position += body.velocity * dt;
            }

            var shapes = new Dictionary<Collider, Shape>();
            foreach (var c in Live())
            {
                shapes[c] = new Shape { collider = c, root = c.transform.root, body = c.attachedRigidbody };
                shapes[c].Measure();
            }
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            foreach (var pair in contacts)
            {
                if (shapes.ContainsKey(pair.Key) && shapes.ContainsKey(pair.Value) && shapes[pair.Key].Touches(shapes[pair.Value]))
                {
                    now.Add(pair);
                }
            }
            foreach (var entry in shapes)
            {
                var c = entry.Key;
                var s = entry.Value;
                // A moved kinematic body also raises OnCollisionEnter here, even against static or
                // kinematic colliders, while Unity by default sends collision events only when a
                // non-kinematic body is involved; this stub also sends no OnCollisionStay or
                // OnCollisionExit.
                if (s.body == null || (s.body.isKinematic && !s.body.moved))
                {
                    continue;
                }
                foreach (var o in shapes)
                {
                    var other = o.Key;
                    if (!c.enabled)
                    {
                        break;
                    }
                    if (o.Value.root == s.root || !other.enabled || !s.Touches(o.Value))
                    {
                        continue;
                    }
                    var pair = new KeyValuePair<Collider, Collider>(c, other);
                    var back = new KeyValuePair<Collider, Collider>(other, c);
                    if (now.Contains(pair) || now.Contains(back))
                    {
                        continue;
                    }
                    now.Add(pair);
                    if (!contacts.Contains(pair) && !contacts.Contains(back))
                    {
                        Engine.Send(c.gameObject, "OnCollisionEnter", new Collision(other));
                        Engine.Send(other.gameObject, "OnCollisionEnter", new Collision(c));
                    }
                }
            }
            contacts = now;
            foreach (var s in shapes.Values)
            {
                if (s.body == null || !free.Contains(s.body))
                {
                    continue;
                }
                foreach (var other in shapes.Values)
                {
                    // A free body is never pushed out of a tree that holds a non-kinematic body,
                    // so two such bodies pass through each other here, unlike in Unity.
                    if (other.root != s.root && !dynamicRoots.Contains(other.root))
                    {
                        PushOut(s, other);
                    }
                }
            }
            foreach (var body in bodies)
            {
                body.moved = false;
            }
        }

        private static void PushOut(Shape s, Shape other)
        {
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (s.Overlap(other, i) <= 0f)
                {
                    return;
                }
                axis = s.Overlap(other, i) < s.Overlap(other, axis) ? i : axis;
            }
            float[] push = { 0f, 0f, 0f };
            push[axis] = s.lo[axis] + s.hi[axis] < other.lo[axis] + other.hi[axis] ? -s.Overlap(other, axis) : s.Overlap(other, axis);
            s.body.transform.position += new Vector3(push[0], push[1], push[2]);
            var v = s.body.velocity;
            s.body.velocity = new Vector3(axis == 0 ? 0f : v.x, axis == 1 ? 0f : v.y, axis == 2 ? 0f : v.z);
            s.Measure();
        }

        private static List<Collider> Live()
        {
            var live = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (c.enabled)
                {
                    live.Add(c);
                }
            }
            return live;
        }

        // A free body with a live body among its parents is held by it, as a joint is.
        private static bool Carried(Rigidbody body)
        {
            var parent = body.transform.parent;
            return parent != null && parent.GetComponentInParent<Rigidbody>() != null;
        }
    }
}
