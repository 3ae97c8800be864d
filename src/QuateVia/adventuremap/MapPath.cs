using System;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Defines a connection between (world) map nodes, and is serialized as part of the world.
    /// </summary>
    [Serializable]
    public class MapPath : IEquatable<MapPath>
    {
        /// <summary>
        /// NavMesh path area for paths that are walkable
        /// </summary>
        public const int PATH_AREA_WALKABLE = 4; //RoadAndTraverse

        /// <summary>
        /// NavMesh path area for paths that are not walkable (duh)
        /// </summary>
        public const int PATH_AREA_NOT_WALKABLE = 3;

        /// <summary>
        /// Default open path color (black)
        /// </summary>
        public static readonly Color OPEN_PATH_COLOR = new Color(0f, 0f, 0f, .5f);

        /// <summary>
        /// Default closed path color
        /// </summary>
        public static readonly Color CLOSED_PATH_COLOR = new Color32(88, 32, 32, 200);

        /// <summary>
        /// Together with toID and type, this is the path's identity for Equals and GetHashCode.
        /// </summary>
        public int fromID;
        /// <summary>
        /// Local to the from node's transform; controlPointTo is local to the to node's transform.
        /// </summary>
        public Vector3 controlPointFrom;

        public int toID;
        public Vector3 controlPointTo;

        public MapPathType type;

        public NavMeshModifier navMeshModifier;

        public LineRenderer pathLineRenderer;

        /// <summary>
        /// Runtime references only; they take no part in equality and must be set before any curve
        /// method runs.
        /// </summary>
        public MapNode from { get; set; }
        public MapNode to { get; set; }

        public void SetRuntimePathColor(Color col)
        {
            if (pathLineRenderer != null)
            {
                pathLineRenderer.startColor = pathLineRenderer.endColor = col;
            }
        }

        public void SetToStraightLine()
        {
            var dir = to.transform.position - from.transform.position;
            // Each control point is a quarter of the from-to vector, taken in its node's local
            // space. With unrotated, unscaled nodes at (0,0,0) and (8,0,0) this gives world points
            // (2,0,0) and (6,0,0), a straight line.
            controlPointFrom = dir * 0.25f;
            controlPointTo = -dir * 0.25f;
        }

        public void SetNavMeshWalkable()
        {
            // Only the modifier's settings change; the NavMesh reflects them when it is next
            // built.
            if (navMeshModifier != null)
            {
                navMeshModifier.overrideArea = true;
                navMeshModifier.area = PATH_AREA_WALKABLE; //RoadAndTraverse
            }
        }

        public bool IsNavMeshWalkable()
        {
            if (navMeshModifier != null)
            {
                return navMeshModifier.overrideArea && navMeshModifier.area == PATH_AREA_WALKABLE; //RoadAndTraverse
            }
            return false;
        }

        /// <summary>
        /// Sample curve at X points and measure distance between each point
        /// </summary>
        /// <returns>Total approximate path length</returns>
        public float ApproximateLength()
        {
            // The end points are the node positions; the control points are converted from
            // node-local to world space.
            Vector3 P0 = @from.transform.position;
            Vector3 P1 = @from.transform.TransformPoint(controlPointFrom);
            Vector3 P2 = to.transform.TransformPoint(controlPointTo);
            Vector3 P3 = to.transform.position;

            Vector3 previousPoint = P0;
            float sampleFreq = 1.0f / 128f;
            float t = 0;
            float totalLen = 0.0f;

            // t runs past 1 through float steps, but GetBezierPoint clamps t, so any extra samples
            // add no length. The sum of 128 chords slightly undercounts a curved path; a straight
            // 10-unit path gives 10.
            while (t <= 1f)
            {
                t += sampleFreq;
                var B = GetBezierPoint(P0, P1, P2, P3, t);
                totalLen += (B - previousPoint).magnitude;
                previousPoint = B;
            }

            return totalLen;
        }

        /// <summary>
        /// Compute a point on the curve so that the distance traveled between each point is equal on each step,
        /// instead of the original method where points are computed with a 0..1 step which causes path end points
        /// to be closer together.
        /// </summary>
        /// <param name="T">Time of the curve, 0-1.</param>
        /// <param name="lengthsLookup">Cached path segment lengths.</param>
        /// <param name="curveLength">Total length of this path.</param>
        /// <param name="realT">Actual T on the curve found by lookup.</param>
        /// <param name="subdivisions">How much the bezier curve is divided into horizontal segments,
        /// changing this alters performance (slightly).</param>
        /// <returns>Path point location</returns>
        public Vector3 ComputePathPointEvenly(float T, ref float[] lengthsLookup, float curveLength, out float realT,
            int subdivisions = 256)
        {
            Vector3 P0 = @from.transform.position;
            Vector3 P1 = @from.transform.TransformPoint(controlPointFrom);
            Vector3 P2 = to.transform.TransformPoint(controlPointTo);
            Vector3 P3 = to.transform.position;

            // The table is passed by ref, so a caller that keeps it pays for building it only
            // once. It is rebuilt when missing or when subdivisions changes.
            if (lengthsLookup == null || lengthsLookup.Length != subdivisions)
            {
                lengthsLookup = new float[subdivisions];

                Vector3 previousPoint = P0;
                var step = 1.0f / subdivisions;
                var len = 0.0f;

                // Entry i holds the chord length from t=0 to t=i/subdivisions, and entry 0 stays
                // 0. When the table is rebuilt, curveLength is replaced by the last entry, which
                // ends at t=(n-1)/n.
                for (int i = 1; i < subdivisions; i++)
                {
                    float t = step * i;
                    Vector3 B = GetBezierPoint(P0, P1, P2, P3, t);
                    len += (B - previousPoint).magnitude;
                    lengthsLookup[i] = len;
                    previousPoint = B;
                }

                curveLength = len;
            }

            float desiredLength = T * curveLength;
            int vmin = 0, vmax = lengthsLookup.Length - 1;
            int imid = 0;
            float result = T;

            // This finds the first entry not below desiredLength. The step back below then leaves
            // imid at the last entry at or below it.
            while (vmin < vmax)
            {
                imid = vmin + (vmax - vmin) / 2;
                if (lengthsLookup[imid] < desiredLength)
                {
                    vmin = imid + 1;
                }
                else
                {
                    vmax = imid;
                }
            }

            imid = vmin;
            if (lengthsLookup[imid] > desiredLength)
            {
                imid -= 1;
            }

            float len1 = lengthsLookup[imid];

            if (Mathf.Abs(len1 - desiredLength) < 0.001f)
            {
                result = (float)imid / lengthsLookup.Length;
            }
            else
            {
                // Example: with 256 entries and imid 10, the result is (10/256 + 11/256) / 2 =
                // 10.5/256, about 0.041.
                float ilerp1 = (float)imid / lengthsLookup.Length;
                float ilerp2 = (imid + 1) / (float)lengthsLookup.Length;

                // NOTE: this appears to be simplification of proper LERP, for the time being it produces good results
                result = (ilerp1 + ilerp2) * 0.5f;
            }

            realT = result;

            return GetBezierPoint(P0, P1, P2, P3, result);
        }

        /// <summary>
        /// Compute a point on the curve.
        /// </summary>
        public Vector3 GetPathPoint(float t)
        {
            Vector3 P0 = @from.transform.position;
            Vector3 P1 = @from.transform.TransformPoint(controlPointFrom);
            Vector3 P2 = to.transform.TransformPoint(controlPointTo);
            Vector3 P3 = to.transform.position;

            return GetBezierPoint(P0, P1, P2, P3, t);
        }

        /// <summary>
        /// Compute direction on the curve.
        /// </summary>
        public Vector3 GetPathDirection(float t)
        {
            Vector3 P0 = @from.transform.position;
            Vector3 P1 = @from.transform.TransformPoint(controlPointFrom);
            Vector3 P2 = to.transform.TransformPoint(controlPointTo);
            Vector3 P3 = to.transform.position;

            return GetBezierDirection(P0, P1, P2, P3, t);
        }

        /// <summary>
        /// Computes point and direction.
        /// </summary>
        /// <param name="t">Time of the curve, 0-1</param>
        /// <param name="point">Location on the path</param>
        /// <param name="dir">Direction on the path</param>
        public void GetPathPointAndDirection(float t, out Vector3 point, out Vector3 dir)
        {
            Vector3 P0 = @from.transform.position;
            Vector3 P1 = @from.transform.TransformPoint(controlPointFrom);
            Vector3 P2 = to.transform.TransformPoint(controlPointTo);
            Vector3 P3 = to.transform.position;

            point = GetBezierPoint(P0, P1, P2, P3, t);
            dir = GetBezierDirection(P0, P1, P2, P3, t);
        }

        /// <summary>
        /// Computes one 3D point on the given 4-point cubic Bezier curve, as
        /// defined by ... well, by the formula here in this implementation.
        /// In our case the 4 points are simply 4 transforms of certain objects
        /// on the terrain, the first and the last transforms being the ends
        /// of the curve itself, and the two middle transforms are control cage
        /// points.
        /// </summary>
        /// <param name="p0">Start point</param>
        /// <param name="p1">P0 control</param>
        /// <param name="p2">P3 control</param>
        /// <param name="p3">End point</param>
        /// <param name="t">Time on curve</param>
        public static Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            // t is clamped, so any value outside 0..1 gives an end point.
            t = Mathf.Clamp01(t);
            float OneMinusT = 1f - t;
            return OneMinusT * OneMinusT * OneMinusT * p0 +
                   3f * OneMinusT * OneMinusT * t * p1 +
                   3f * OneMinusT * t * t * p2 +
                   t * t * t * p3;
        }

        /// <summary>
        /// Computes the first derivative direction of the 3D point on the given
        /// 4-point cubic Bezier curve, as defined by ... well, by the formula
        /// here in this implementation.  In our case the 4 points are simply 4 transforms
        /// of certain objects on the terrain, the first and the last transforms
        /// being the ends of the curve itself, and the two middle transforms are
        /// control cage points.
        /// </summary>
        public static Vector3 GetBezierDirection(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;

            // This is the derivative and is not normalised, so its length changes along the curve.
            // It is zero at t=0 when p1 equals p0.
            float x = 3f * oneMinusT * oneMinusT * (p1.x - p0.x) +
                      6f * oneMinusT * t * (p2.x - p1.x) +
                      3f * t * t * (p3.x - p2.x);

            float y = 3f * oneMinusT * oneMinusT * (p1.y - p0.y) +
                      6f * oneMinusT * t * (p2.y - p1.y) +
                      3f * t * t * (p3.y - p2.y);

            float z = 3f * oneMinusT * oneMinusT * (p1.z - p0.z) +
                      6f * oneMinusT * t * (p2.z - p1.z) +
                      3f * t * t * (p3.z - p2.z);

            return new Vector3(x, y, z);
        }


        public override string ToString()
        {
            return string.Format("MapPath: ({2}) {0}({3}) -> {1}({4})",
                (from != null ? @from.name : "?"), (to != null ? to.name : "?"), type, fromID, toID);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing. The hash uses the same three fields as Equals.
            unchecked
            {
                int hash = 23;
                hash = hash * 37 + fromID.GetHashCode();
                hash = hash * 37 + toID.GetHashCode();
                hash = hash * 37 + type.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Also false for null, because "is" fails on null.
        /// </summary>
        public override bool Equals(object obj) { return obj is MapPath && Equals((MapPath)obj); }

        public bool Equals(MapPath other)
        {
            if (other == null)
            {
                return false;
            }
            return other.fromID == fromID && other.toID == toID && other.type == type;
        }
    }
}
