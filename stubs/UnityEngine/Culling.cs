// Stand-in for Unity's CullingGroup: own code for the headless run, not Unity's.
// Each frame (TickAll, called by the frame loop) every live group tests its spheres against its target camera's
// view frustum and reports the spheres whose visibility changed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CullingGroupEvent
    {
        private int indexValue;
        private bool isVisibleValue;
        private bool wasVisibleValue;

        internal CullingGroupEvent(int index, bool isVisible, bool wasVisible)
        {
            indexValue = index;
            isVisibleValue = isVisible;
            wasVisibleValue = wasVisible;
        }

        public int index
        {
            get { return indexValue; }
        }

        public bool hasBecomeVisible
        {
            get { return isVisibleValue && !wasVisibleValue; }
        }

        public bool hasBecomeInvisible
        {
            get { return !isVisibleValue && wasVisibleValue; }
        }
    }

    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        private static readonly List<CullingGroup> liveGroups = new List<CullingGroup>();

        private BoundingSphere[] spheres;
        private int sphereCount;
        private bool[] visible = new bool[0];
        private bool disposed;

        public CullingGroup()
        {
            liveGroups.Add(this);
        }

        public StateChanged onStateChanged { get; set; }

        public Camera targetCamera { get; set; }

        /// <summary>
        /// Uses the given array itself, so later changes to its elements are seen; all its spheres are in use.
        /// </summary>
        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            spheres = array;
            sphereCount = array == null ? 0 : array.Length;
            Array.Resize(ref visible, sphereCount);
        }

        public void SetBoundingSphereCount(int count)
        {
            int length = spheres == null ? 0 : spheres.Length;
            if (count < 0 || count > length)
            {
                throw new ArgumentOutOfRangeException("count", "Count must be between 0 and the length of the bounding spheres array (" + length + ").");
            }
            for (int i = count; i < sphereCount && i < visible.Length; i++) visible[i] = false;
            sphereCount = count;
        }

        public bool IsVisible(int index)
        {
            if (disposed) return false;
            if (index < 0 || index >= sphereCount) throw new ArgumentOutOfRangeException("index");
            return visible[index];
        }

        public void Dispose()
        {
            disposed = true;
            onStateChanged = null;
            targetCamera = null;
            spheres = null;
            sphereCount = 0;
            liveGroups.Remove(this);
        }

        /// <summary>
        /// Culls every live group against its camera, as rendering does each frame.
        /// </summary>
        internal static void TickAll()
        {
            foreach (CullingGroup group in liveGroups.ToArray()) group.Tick();
        }

        private void Tick()
        {
            Camera cam = targetCamera;
            if (disposed || spheres == null || cam == null || !cam.isActiveAndEnabled) return;
            Vector4[] planes = FrustumPlanes(cam.projectionMatrix * cam.worldToCameraMatrix);
            List<CullingGroupEvent> changes = new List<CullingGroupEvent>();
            int count = Math.Min(sphereCount, spheres.Length);
            for (int i = 0; i < count; i++)
            {
                bool now = InFrustum(planes, spheres[i]);
                if (now != visible[i]) changes.Add(new CullingGroupEvent(i, now, visible[i]));
                visible[i] = now;
            }
            foreach (CullingGroupEvent e in changes)
            {
                StateChanged callback = onStateChanged;
                if (callback == null || disposed) break;
                try
                {
                    callback(e);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        /// <summary>
        /// The six planes (a, b, c, d; inside where a*x + b*y + c*z + d >= 0) of a clip matrix whose
        /// view volume is -w..w on each axis.
        /// </summary>
        private static Vector4[] FrustumPlanes(Matrix4x4 m)
        {
            Vector4 r0 = m.GetRow(0);
            Vector4 r1 = m.GetRow(1);
            Vector4 r2 = m.GetRow(2);
            Vector4 r3 = m.GetRow(3);
            return new Vector4[] { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
        }

        private static bool InFrustum(Vector4[] planes, BoundingSphere sphere)
        {
            Vector3 c = sphere.position;
            foreach (Vector4 p in planes)
            {
                float length = Mathf.Sqrt(p.x * p.x + p.y * p.y + p.z * p.z);
                if (length <= 0f) continue;
                float distance = (p.x * c.x + p.y * c.y + p.z * c.z + p.w) / length;
                if (distance < -sphere.radius) return false;
            }
            return true;
        }
    }
}
