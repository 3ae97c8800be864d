// Stand-in for Unity's physics queries (UnityEngine: colliders, raycasts, 2D ray intersection):
// own code for the headless run, not Unity's. Rays are tested against the shapes exactly; there is no simulation.
using System;

namespace UnityEngine
{
    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Vector3 point
        {
            get { return m_Point; }
        }

        public float distance
        {
            get { return m_Distance; }
        }

        public Vector3 normal
        {
            get { return m_Normal; }
        }

        public Collider collider
        {
            get { return m_Collider; }
        }
    }

    /// <summary>
    /// A 3D collider. As in Unity it is a component with its own enabled flag, not a Behaviour.
    /// A ray that starts inside the shape does not hit it.
    /// </summary>
    public class Collider : Component
    {
        private bool enabledInternal = true;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float distance;
            Vector3 normal;
            if (!Live || !Intersect(ray.origin, ray.direction, out distance, out normal) || distance > maxDistance) return false;
            hitInfo = new RaycastHit(this, ray.GetPoint(distance), normal, distance);
            return true;
        }

        internal bool Live
        {
            get { return !destroyed && enabledInternal && gameObject.activeInHierarchy; }
        }

        // Entry distance along a unit direction and the surface normal there; false when missed or started inside.
        internal virtual bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }

    /// <summary>
    /// A box of the given size around center in the object's space, turned by its rotation and stretched by its lossyScale.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; } = Vector3.zero;
        public Vector3 size { get; } = Vector3.one;

        private void Frame(out Vector3 worldCenter, out Vector3[] axes, out Vector3 halfExtents)
        {
            Transform t = transform;
            Quaternion r = t.rotation;
            Vector3 s = t.lossyScale;
            worldCenter = t.position + r * Vector3.Scale(center, s);
            axes = new Vector3[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            halfExtents = new Vector3(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f, Math.Abs(size.z * s.z) * 0.5f);
        }

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 c;
            Vector3[] axes;
            Vector3 h;
            Frame(out c, out axes, out h);
            Vector3 p = origin - c;
            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            Vector3 enterNormal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float e = Vector3.Dot(axes[i], p);
                float f = Vector3.Dot(axes[i], direction);
                if (Math.Abs(f) < 1e-8f)
                {
                    if (e < -h[i] || e > h[i]) return false;
                    continue;
                }
                // The ray enters through the face it is heading against.
                float t1 = (-Math.Sign(f) * h[i] - e) / f;
                float t2 = (Math.Sign(f) * h[i] - e) / f;
                Vector3 n = f > 0f ? -axes[i] : axes[i];
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    enterNormal = n;
                }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            if (tEnter < 0f) return false;
            distance = tEnter;
            normal = enterNormal;
            return true;
        }
    }

    /// <summary>
    /// A sphere around center in the object's space; its radius grows with the largest axis of lossyScale.
    /// </summary>
    public class SphereCollider : Collider
    {
        public Vector3 center { get; } = Vector3.zero;
        public float radius { get; } = 0.5f;

        private void Frame(out Vector3 worldCenter, out float worldRadius)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            worldCenter = t.position + t.rotation * Vector3.Scale(center, s);
            worldRadius = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 c;
            float r;
            Frame(out c, out r);
            Vector3 m = origin - c;
            float b = Vector3.Dot(m, direction);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc < 0f) return false;
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            distance = -b - (float)Math.Sqrt(disc);
            if (distance < 0f) distance = 0f;
            normal = r > 0f ? (origin + direction * distance - c) / r : -direction;
            return true;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>
        /// The nearest hit among the enabled colliders on active objects whose layer is in layerMask.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            if (ray.direction == Vector3.zero) return false;
            bool found = false;
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    Collider collider = c as Collider;
                    RaycastHit hit;
                    if (collider == null || !collider.Raycast(ray, out hit, maxDistance)) continue;
                    if (!found || hit.distance < hitInfo.distance)
                    {
                        hitInfo = hit;
                        found = true;
                    }
                }
            }
            return found;
        }
    }

    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private Vector2 m_Point;
        private float m_Distance;

        internal RaycastHit2D(Collider2D collider, Vector2 point, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Distance = distance;
        }

        public Collider2D collider
        {
            get { return m_Collider; }
        }

        public Vector2 point
        {
            get { return m_Point; }
        }
    }

    /// <summary>
    /// A 2D collider: a flat shape in the XY plane at its object's z, turned only about z (as 2D physics does).
    /// In Unity Collider2D is a Behaviour.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; } = Vector2.zero;

        internal bool Live
        {
            get { return !destroyed && enabled && gameObject.activeInHierarchy; }
        }

        // The point in the collider's own unscaled XY space, or false when the scale is flat.
        internal bool ToLocal(Vector2 worldPoint, out Vector2 local)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            local = Vector2.zero;
            if (s.x == 0f || s.y == 0f) return false;
            Vector3 right = t.rotation * Vector3.right;
            float angle = (float)Math.Atan2(right.y, right.x);
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            Vector3 p = t.position;
            float dx = worldPoint.x - p.x;
            float dy = worldPoint.y - p.y;
            local = new Vector2((cos * dx + sin * dy) / s.x, (-sin * dx + cos * dy) / s.y);
            return true;
        }

        internal virtual bool OverlapPoint2D(Vector2 worldPoint)
        {
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool OverlapPoint2D(Vector2 worldPoint)
        {
            Vector2 local;
            if (!ToLocal(worldPoint, out local)) return false;
            return Math.Abs(local.x - offset.x) <= Math.Abs(size.x) * 0.5f && Math.Abs(local.y - offset.y) <= Math.Abs(size.y) * 0.5f;
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Where the 3D ray first meets a 2D collider: each collider is cut with the plane z = its object's z,
        /// and the nearest crossing (within distance) that lies inside a shape wins.
        /// </summary>
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D();
            float bestDistance = float.PositiveInfinity;
            Vector3 o = ray.origin;
            Vector3 d = ray.direction;
            if (d.z == 0f) return best;
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    Collider2D collider = c as Collider2D;
                    if (collider == null || !collider.Live) continue;
                    float t = (go.transform.position.z - o.z) / d.z;
                    if (t < 0f || t > distance || t >= bestDistance) continue;
                    Vector3 point = o + d * t;
                    if (!collider.OverlapPoint2D(point)) continue;
                    best = new RaycastHit2D(collider, point, t);
                    bestDistance = t;
                }
            }
            return best;
        }
    }
}
