using UnityEngine;

namespace QuateVia
{
    public static class CameraFrustumPlanes
    {
        /// <summary>
        /// Fills the six planes of the camera's view frustum (left, right, bottom, top, near, far) into planes,
        /// normals pointing inwards, without allocating. With sidesOnly, near and far are left open.
        /// </summary>
        public static void CalculateFrustumPlanes(Camera camera, ref Plane[] planes, bool sidesOnly)
        {
            // A null or too short array is replaced, so the caller's reference can change. A
            // longer array keeps its entries past index 5 untouched.
            if (planes == null || planes.Length < 6) planes = new Plane[6];

            // Clip space keeps a point inside when -w <= x, y, z <= w. Each bound gives the plane
            // row 3 plus or minus row i. That fills left/right, bottom/top and near/far in that
            // order.
            Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
            Vector4 row3 = m.GetRow(3);
            for (int i = 0; i < 3; i++)
            {
                Vector4 row = m.GetRow(i);
                planes[i * 2] = ToPlane(row3 + row);
                planes[i * 2 + 1] = ToPlane(row3 - row);
            }

            if (sidesOnly)
            {
                // A default Plane has zero normal and distance, so every point is at distance 0
                // from it. IsInsideFrustum does not treat 0 as outside.
                planes[4] = new Plane();
                planes[5] = new Plane();
            }
        }

        private static Plane ToPlane(Vector4 v)
        {
            Vector3 normal = new Vector3(v.x, v.y, v.z);
            float length = normal.magnitude;
            // Dividing by the normal's length makes GetDistanceToPoint return world-space
            // distances.
            return new Plane(normal / length, v.w / length);
        }

        public static bool IsInsideFrustum(Vector3 point, Plane[] planes)
        {
            for (int i = 0; i < planes.Length; i++)
            {
                // A point exactly on a plane counts as inside.
                if (planes[i].GetDistanceToPoint(point) < 0f) return false;
            }
            return true;
        }

        /// <summary>
        /// True when the camera sees the point: in front of it and inside its viewport.
        /// </summary>
        public static bool IsPointVisibleInViewPort(Camera camera, Vector3 point)
        {
            Vector3 viewport = camera.WorldToViewportPoint(point);
            // z is the depth in front of the camera, negative behind it. The viewport edges 0 and
            // 1 count as visible.
            return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
        }
    }
}
