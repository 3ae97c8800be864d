// Stand-in for Unity's navigation (UnityEngine.AI: NavMesh, NavMeshAgent, NavMeshObstacle, paths):
// own code for the headless run, not Unity's. The walkable space is one open horizontal plane of the
// "Walkable" area at height NavMesh.PlaneHeight; paths are straight lines on it; obstacles do not carve it.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public enum NavMeshObstacleShape
    {
        Capsule = 0,
        Box = 1
    }

    public struct NavMeshHit
    {
        private Vector3 m_Position;
        private Vector3 m_Normal;
        private float m_Distance;
        private int m_Mask;
        private bool m_Hit;

        public Vector3 position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public Vector3 normal
        {
            set { m_Normal = value; }
        }

        public float distance
        {
            set { m_Distance = value; }
        }

        public int mask
        {
            set { m_Mask = value; }
        }

        public bool hit
        {
            set { m_Hit = value; }
        }
    }

    public sealed class NavMeshPath
    {
        private Vector3[] cornersInternal = new Vector3[0];
        private NavMeshPathStatus statusInternal = NavMeshPathStatus.PathInvalid;

        /// <summary>
        /// A copy of the path's corners, from start to end.
        /// </summary>
        public Vector3[] corners
        {
            get { return (Vector3[])cornersInternal.Clone(); }
        }

        public NavMeshPathStatus status
        {
            get { return statusInternal; }
        }

        public void ClearCorners()
        {
            cornersInternal = new Vector3[0];
            statusInternal = NavMeshPathStatus.PathInvalid;
        }

        internal Vector3[] CornersInternal
        {
            get { return cornersInternal; }
        }

        internal void Set(Vector3[] newCorners, NavMeshPathStatus newStatus)
        {
            cornersInternal = newCorners;
            statusInternal = newStatus;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Height of the walkable plane; the host sets it.
        /// </summary>
        internal static float PlaneHeight = 0f;

        // The plane's area; a query finds it only when its area mask has this bit.
        internal const int PlaneArea = 0;

        // Search distance used for the ends of a path.
        internal const float PathEndSampleDistance = 100f;

        /// <summary>
        /// Area names to indices: Unity's built-in areas; the host may add the project's own.
        /// </summary>
        internal static readonly Dictionary<string, int> areaNames = new Dictionary<string, int>
        {
            { "Walkable", 0 },
            { "Not Walkable", 1 },
            { "Jump", 2 }
        };

        public static float avoidancePredictionTime { get; set; } = 2f;

        public static int GetAreaFromName(string areaName)
        {
            int area;
            return areaName != null && areaNames.TryGetValue(areaName, out area) ? area : -1;
        }

        /// <summary>
        /// The point of the plane right above or below source, when it lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            float distance = Math.Abs(sourcePosition.y - PlaneHeight);
            if ((areaMask & (1 << PlaneArea)) == 0 || !(distance <= maxDistance))
            {
                hit.position = Vector3.positiveInfinity;
                hit.distance = float.PositiveInfinity;
                return false;
            }
            hit.position = new Vector3(sourcePosition.x, PlaneHeight, sourcePosition.z);
            hit.normal = Vector3.up;
            hit.distance = distance;
            hit.mask = 1 << PlaneArea;
            hit.hit = true;
            return true;
        }

        /// <summary>
        /// The straight path on the plane between the points below/above both ends; invalid when an end is not
        /// near the plane.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            NavMeshHit start;
            NavMeshHit end;
            if (!SamplePosition(sourcePosition, out start, PathEndSampleDistance, areaMask) || !SamplePosition(targetPosition, out end, PathEndSampleDistance, areaMask))
            {
                path.ClearCorners();
                return false;
            }
            path.Set(new Vector3[] { start.position, end.position }, NavMeshPathStatus.PathComplete);
            return true;
        }
    }

    /// <summary>
    /// An agent walking on the plane. While it has a path and is not stopped, each frame it walks toward the next
    /// corner at speed (constant, no acceleration), turning toward its heading at angularSpeed when updateRotation;
    /// it halts stoppingDistance short of the end (keeping the path) or, with no stopping distance, reaches the end
    /// and drops the path. Disabling the agent or deactivating its object drops the path, as in Unity.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed { get; } = 3.5f;
        public float angularSpeed { get; } = 120f;
        public float stoppingDistance { get; set; }
        public float radius { get; } = 0.5f;
        public float height { get; } = 2f;
        public float baseOffset { get; }
        public bool updateRotation { get; set; } = true;
        public int areaMask { get; } = NavMesh.AllAreas;

        private bool updatePositionInternal = true;

        [NonSerialized]
        private Vector3[] pathCorners;
        [NonSerialized]
        private int nextCorner;
        [NonSerialized]
        private Vector3 velocityInternal;
        [NonSerialized]
        private bool stopped;
        [NonSerialized]
        private bool wasRunning;
        [NonSerialized]
        private Vector3 simulatedPosition;

        // Enabled on an active object; when that changes, the path is dropped.
        private bool Running
        {
            get
            {
                bool running = !destroyed && gameObject != null && isActiveAndEnabled;
                if (running != wasRunning)
                {
                    wasRunning = running;
                    pathCorners = null;
                    velocityInternal = Vector3.zero;
                    simulatedPosition = transform.position;
                }
                return running;
            }
        }

        // Where the agent is; with updatePosition off it moves without moving the transform.
        private Vector3 AgentPosition
        {
            get { return updatePositionInternal ? transform.position : simulatedPosition; }
            set
            {
                simulatedPosition = value;
                if (updatePositionInternal) transform.position = value;
            }
        }

        // The agent is placed on the plane when its feet are within its height of it.
        private float PlacementRange
        {
            get { return Math.Max(height, 0.1f); }
        }

        private Vector3 Ground
        {
            get
            {
                Vector3 p = AgentPosition;
                return new Vector3(p.x, NavMesh.PlaneHeight, p.z);
            }
        }

        private bool OnMesh
        {
            get
            {
                if (!Running || (areaMask & (1 << NavMesh.PlaneArea)) == 0) return false;
                return Math.Abs(AgentPosition.y - baseOffset - NavMesh.PlaneHeight) <= PlacementRange;
            }
        }

        private bool RequireOnMesh(string member)
        {
            if (OnMesh) return true;
            Debug.LogError("\"" + member + "\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }

        public bool isOnNavMesh
        {
            get { return OnMesh; }
        }

        public bool hasPath
        {
            get { return Running && pathCorners != null; }
        }

        public bool isStopped
        {
            get
            {
                RequireOnMesh("isStopped");
                return stopped;
            }
            set
            {
                if (RequireOnMesh("isStopped")) stopped = value;
            }
        }

        /// <summary>
        /// The end of the path; without one, the agent's own point on the plane (infinity when it is off the plane).
        /// </summary>
        public Vector3 destination
        {
            get
            {
                if (hasPath) return pathCorners[pathCorners.Length - 1];
                return OnMesh ? Ground : Vector3.positiveInfinity;
            }
            set { SetDestination(value); }
        }

        /// <summary>
        /// The corner the agent is heading for; its own point when it has no path.
        /// </summary>
        public Vector3 steeringTarget
        {
            get { return hasPath ? pathCorners[nextCorner] : Ground; }
        }

        /// <summary>
        /// The distance left along the path's corners; 0 without a path.
        /// </summary>
        public float remainingDistance
        {
            get
            {
                if (!RequireOnMesh("GetRemainingDistance")) return 0f;
                return hasPath ? Remaining(Ground) : 0f;
            }
        }

        public Vector3 velocity
        {
            get { return Running ? velocityInternal : Vector3.zero; }
            set { velocityInternal = value; }
        }

        private float Remaining(Vector3 from)
        {
            float total = 0f;
            Vector3 p = from;
            for (int i = nextCorner; i < pathCorners.Length; i++)
            {
                total += Vector3.Distance(p, pathCorners[i]);
                p = pathCorners[i];
            }
            return total;
        }

        private void Follow(Vector3[] corners)
        {
            pathCorners = corners;
            nextCorner = Math.Min(1, corners.Length - 1);
        }

        public bool SetDestination(Vector3 target)
        {
            if (!RequireOnMesh("SetDestination")) return false;
            NavMeshPath path = new NavMeshPath();
            if (!NavMesh.CalculatePath(Ground, target, areaMask, path)) return false;
            Follow(path.corners);
            return true;
        }

        /// <summary>
        /// Follows a copy of the path; an invalid or empty one clears the agent's path and returns false.
        /// </summary>
        public bool SetPath(NavMeshPath path)
        {
            if (!RequireOnMesh("SetPath")) return false;
            if (path == null || path.status == NavMeshPathStatus.PathInvalid || path.CornersInternal.Length == 0)
            {
                pathCorners = null;
                return false;
            }
            Follow(path.corners);
            return true;
        }

        /// <summary>
        /// Fills path with the way from the agent to target; true when there is one (complete or partial).
        /// </summary>
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (!RequireOnMesh("CalculatePath")) return false;
            return NavMesh.CalculatePath(Ground, targetPosition, areaMask, path);
        }

        public void ResetPath()
        {
            if (RequireOnMesh("ResetPath")) pathCorners = null;
        }

        /// <summary>
        /// Moves an active agent to the plane point at newPosition (dropping its path) when that is within its
        /// placement range; otherwise leaves it and returns false.
        /// </summary>
        public bool Warp(Vector3 newPosition)
        {
            if (!Running) return false;
            NavMeshHit hit;
            if (!NavMesh.SamplePosition(newPosition, out hit, PlacementRange, areaMask)) return false;
            pathCorners = null;
            velocityInternal = Vector3.zero;
            AgentPosition = hit.position + Vector3.up * baseOffset;
            return true;
        }

        internal override void EngineUpdate()
        {
            if (!OnMesh)
            {
                velocityInternal = Vector3.zero;
                return;
            }
            float dt = Time.deltaTime;
            Vector3 ground = Ground;
            Vector3 before = ground;
            if (pathCorners != null && !stopped && dt > 0f)
            {
                float budget = Math.Min(speed * dt, Remaining(ground) - stoppingDistance);
                while (budget > 1e-5f && nextCorner < pathCorners.Length)
                {
                    Vector3 corner = pathCorners[nextCorner];
                    float d = Vector3.Distance(ground, corner);
                    if (d <= budget)
                    {
                        ground = corner;
                        budget -= d;
                        if (nextCorner == pathCorners.Length - 1) break;
                        nextCorner++;
                    }
                    else
                    {
                        ground = Vector3.MoveTowards(ground, corner, budget);
                        budget = 0f;
                    }
                }
                if (ground == pathCorners[pathCorners.Length - 1]) pathCorners = null;
            }
            if (dt > 0f) velocityInternal = (ground - before) / dt;
            Vector3 newPosition = ground + Vector3.up * baseOffset;
            if (AgentPosition != newPosition) AgentPosition = newPosition;
            Vector3 heading = new Vector3(velocityInternal.x, 0f, velocityInternal.z);
            if (updateRotation && updatePositionInternal && heading.sqrMagnitude > 1e-8f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(heading), angularSpeed * dt);
            }
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
        public float radius { get; set; } = 0.5f;
        public NavMeshObstacleShape shape { get; } = NavMeshObstacleShape.Box;
    }
}
