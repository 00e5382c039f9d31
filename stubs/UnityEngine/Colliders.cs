// Stand-in for the Unity engine: 2D colliders with box distances, bodies and contacts as plain data.
using System;

namespace UnityEngine
{
    public struct ColliderDistance2D
    {
        public float distance { get; set; }
    }

    public class Collider2D : Component
    {
        public bool isTrigger { get; set; }

        // World-space outline of the collider, in order around it.
        internal virtual Vector2[] Corners()
        {
            return new Vector2[] { transform.position };
        }

        // Gap between the two outlines, or minus the least push that separates them when they overlap.
        public ColliderDistance2D Distance(Collider2D collider)
        {
            Vector2[] a = Corners(), b = collider.Corners();
            float pen = float.MaxValue;
            bool apart = false;
            foreach (var poly in new[] { a, b })
            {
                for (int i = 0; i < poly.Length && poly.Length > 1; i++)
                {
                    Vector2 e = poly[(i + 1) % poly.Length] - poly[i];
                    var axis = new Vector2(-e.y, e.x).normalized;
                    Project(a, axis, out float minA, out float maxA);
                    Project(b, axis, out float minB, out float maxB);
                    float overlap = Math.Min(maxA, maxB) - Math.Max(minA, minB);
                    if (overlap < 0)
                        apart = true;
                    pen = Math.Min(pen, overlap);
                }
            }
            if (!apart && pen != float.MaxValue)
                return new ColliderDistance2D { distance = -pen };
            float d = Math.Min(Gap(a, b), Gap(b, a));
            return new ColliderDistance2D { distance = d };
        }

        static void Project(Vector2[] poly, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (var p in poly)
            {
                float v = Vector2.Dot(p, axis);
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }
        }

        // Least distance from a corner of a to an edge (or the single point) of b.
        static float Gap(Vector2[] a, Vector2[] b)
        {
            float best = float.MaxValue;
            foreach (var p in a)
            {
                for (int i = 0; i < b.Length; i++)
                {
                    Vector2 s = b[i], e = b[(i + 1) % b.Length] - s;
                    float t = e.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(p - s, e) / e.sqrMagnitude) : 0;
                    best = Math.Min(best, (p - (s + e * t)).magnitude);
                }
            }
            return best;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2[] Corners()
        {
            float x = size.x * 0.5f, y = size.y * 0.5f;
            return new Vector2[]
            {
                transform.TransformPoint(new Vector3(-x, -y, 0)), transform.TransformPoint(new Vector3(x, -y, 0)),
                transform.TransformPoint(new Vector3(x, y, 0)), transform.TransformPoint(new Vector3(-x, y, 0))
            };
        }
    }

    public enum ForceMode
    {
        Impulse = 1
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }

        // No simulation: an impulse on a body of mass 1 adds to its velocity.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            if (!isKinematic)
                velocity += force;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; }
        public Vector3 normal { get; set; }
    }

    // Contacts are not simulated: a test or host builds one and sends OnCollisionEnter itself.
    public class Collision
    {
        public GameObject gameObject { get; set; }
        public ContactPoint[] contacts { get; set; }
    }
}
