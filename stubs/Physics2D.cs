// Stand-in for the Unity engine's 2D physics, not the engine itself: plain gravity and moves,
// circles that rest on edge colliders and touch each other, and raycasts onto edges. No bounce,
// friction, spin or push between bodies.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public enum ForceMode2D { Force, Impulse }

    /// <summary>
    /// Mass 1.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public Vector2 velocity;
        public float gravityScale = 1f;

        public void AddForce(Vector2 force, ForceMode2D mode) =>
            velocity += mode == ForceMode2D.Impulse ? force : force * Time.deltaTime;
    }

    public class Collider2D : Behaviour { }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    /// <summary>
    /// A line through its points, taken from its object's position.
    /// </summary>
    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public GameObject gameObject => collider.gameObject;
        public ContactPoint2D[] contacts;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public Vector2 normal;
    }

    public static class Physics2D
    {
        static readonly Vector2 gravity = new Vector2(0f, -9.81f);
        internal static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static IEnumerable<(Collider2D collider, Vector2 a, Vector2 b)> Segments() =>
            from edge in Engine.Live<EdgeCollider2D>()
            let origin = (Vector2)edge.transform.position
            from i in Enumerable.Range(0, System.Math.Max(edge.points.Length - 1, 0))
            select ((Collider2D)edge, edge.points[i] + origin, edge.points[i + 1] + origin);

        /// <summary>
        /// The nearest hit on an edge, with the edge's normal on the ray's side; the mask is not read.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask = -1)
        {
            var best = new RaycastHit2D { distance = distance };
            Vector2 d = direction.normalized;
            // Only edge colliders are tried, so a ray passes through circles, where Unity's
            // Physics2D.Raycast would report any collider in its path.
            foreach (var (collider, a, b) in Segments())
            {
                Vector2 e = b - a, w = a - origin;
                float denominator = Cross(d, e);
                if (denominator == 0f)
                {
                    continue;
                }
                float t = Cross(w, e) / denominator, s = Cross(w, d) / denominator;
                if (t >= 0f && t <= best.distance && s >= 0f && s <= 1f)
                {
                    Vector2 normal = new Vector2(-e.y, e.x).normalized;
                    best = new RaycastHit2D { collider = collider, point = origin + d * t, distance = t,
                        normal = Vector2.Dot(normal, d) > 0f ? normal * -1f : normal };
                }
            }
            return best;
        }

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        internal static void Step()
        {
            // Only Dynamic bodies are moved here; a Kinematic body stays put whatever its
            // velocity, whereas in Unity a Kinematic body still moves by its velocity.
            var bodies = Engine.Live<Rigidbody2D>().Where(b => b.bodyType == RigidbodyType2D.Dynamic).ToList();
            foreach (var body in bodies)
            {
                body.velocity += gravity * body.gravityScale * Time.deltaTime;
                body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
            }
            foreach (var circle in bodies.Select(b => b.GetComponent<CircleCollider2D>()).Where(c => c != null && c.enabled))
            {
                Ground(circle);
            }

            var circles = Engine.Live<CircleCollider2D>().ToList();
            for (int i = 0; i < circles.Count; i++)
            {
                for (int j = i + 1; j < circles.Count; j++)
                {
                    CircleCollider2D one = circles[i], other = circles[j];
                    Vector2 apart = one.transform.position - other.transform.position;
                    if (apart.magnitude >= one.radius + other.radius)
                    {
                        // Circles that part are only dropped from the set, with no
                        // OnCollisionExit2D, which Unity would send.
                        touching.Remove((one, other));
                    }
                    else if ((IsDynamic(one) || IsDynamic(other)) && touching.Add((one, other)))
                    {
                        Send(one, "OnCollisionEnter2D", other, apart.normalized);
                        Send(other, "OnCollisionEnter2D", one, apart.normalized * -1f);
                    }
                }
            }
        }

        static bool IsDynamic(Collider2D collider) =>
            collider.GetComponent<Rigidbody2D>()?.bodyType == RigidbodyType2D.Dynamic;

        /// <summary>
        /// Sets a circle back on the ground under it, taking away its speed into the ground.
        /// </summary>
        static void Ground(CircleCollider2D circle)
        {
            var body = circle.GetComponent<Rigidbody2D>();
            Vector2 center = circle.transform.position;
            foreach (var (collider, a, b) in Segments().Where(s => s.a.x <= center.x && center.x < s.b.x))
            {
                Vector2 normal = new Vector2(a.y - b.y, b.x - a.x).normalized;
                float depth = circle.radius - Vector2.Dot(center - a, normal);
                if (depth < -0.01f)
                {
                    if (touching.Remove((circle, collider)))
                    {
                        Send(circle, "OnCollisionExit2D", collider, normal);
                    }
                    continue;
                }
                circle.transform.position += (Vector3)(normal * depth);
                body.velocity -= normal * System.Math.Min(Vector2.Dot(body.velocity, normal), 0f);
                if (touching.Add((circle, collider)))
                {
                    Send(circle, "OnCollisionEnter2D", collider, normal);
                }
            }
        }

        static void Send(Collider2D to, string message, Collider2D other, Vector2 normal)
        {
            var collision = new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { normal = normal } } };
            // Disabled scripts get no message here, while Unity sends collision messages to
            // disabled scripts as well.
            foreach (var script in to.gameObject.components.OfType<MonoBehaviour>().Where(s => s.enabled))
            {
                Engine.Call(script, message, new object[] { collision });
            }
        }
    }
}
