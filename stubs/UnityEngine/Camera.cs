// Stand-in for Unity's Camera, GUILayer, GUIElement/GUITexture and RenderTexture (UnityEngine):
// own code for the headless run, not Unity's. Nothing is drawn; the projections are exact.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
    }

    /// <summary>
    /// A camera. Camera space is right-handed and looks down -Z (as OpenGL); the screen is Screen.width x Screen.height
    /// pixels with (0, 0) at the bottom left; viewport and screen points carry as z the distance in front of the camera.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public float farClipPlane { get; } = 1000f;
        public bool orthographic { get; }
        public float orthographicSize { get; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        /// <summary>
        /// The first enabled camera on an active object tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.AllGameObjects())
                {
                    if (!go.activeInHierarchy || go.tag != "MainCamera") continue;
                    foreach (Component c in go.components)
                    {
                        Camera cam = c as Camera;
                        if (cam != null && !cam.destroyed && cam.enabled) return cam;
                    }
                }
                return null;
            }
        }

        private static List<Camera> Enabled()
        {
            List<Camera> list = new List<Camera>();
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    Camera cam = c as Camera;
                    if (cam != null && !cam.destroyed && cam.enabled) list.Add(cam);
                }
            }
            // Stable: cameras of equal depth keep the order of their objects.
            Camera[] sorted = list.ToArray();
            float[] keys = new float[sorted.Length];
            int[] order = new int[sorted.Length];
            for (int i = 0; i < sorted.Length; i++)
            {
                keys[i] = sorted[i].depth;
                order[i] = i;
            }
            Array.Sort(order, (a, b) => keys[a] != keys[b] ? keys[a].CompareTo(keys[b]) : a.CompareTo(b));
            List<Camera> result = new List<Camera>(sorted.Length);
            foreach (int i in order) result.Add(sorted[i]);
            return result;
        }

        /// <summary>
        /// The enabled cameras on active objects, by depth.
        /// </summary>
        public static Camera[] allCameras
        {
            get { return Enabled().ToArray(); }
        }

        public static int allCamerasCount
        {
            get { return Enabled().Count; }
        }

        /// <summary>
        /// Fills cameras with allCameras as far as it holds them; returns how many were filled.
        /// </summary>
        public static int GetAllCameras(Camera[] cameras)
        {
            if (cameras == null) throw new ArgumentNullException("cameras");
            List<Camera> list = Enabled();
            int count = Math.Min(list.Count, cameras.Length);
            for (int i = 0; i < count; i++) cameras[i] = list[i];
            return count;
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 inverseRigid = Matrix4x4.Rotate(Quaternion.Inverse(transform.rotation)) * Matrix4x4.Translate(-transform.position);
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * inverseRigid;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                {
                    float halfWidth = orthographicSize * aspect;
                    return Matrix4x4.Ortho(-halfWidth, halfWidth, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        // Half extents of the view at one unit in front of the camera (perspective) or of the whole view (orthographic).
        private void HalfExtents(out float halfWidth, out float halfHeight)
        {
            if (orthographic)
            {
                halfHeight = orthographicSize;
            }
            else
            {
                halfHeight = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            }
            halfWidth = halfHeight * aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // Camera-local, with +z in front of the camera.
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfWidth;
            float halfHeight;
            HalfExtents(out halfWidth, out halfHeight);
            float w = orthographic ? 1f : v.z;
            float ndcX = v.x / (halfWidth * w);
            float ndcY = v.y / (halfHeight * w);
            return new Vector3((ndcX + 1f) * 0.5f, (ndcY + 1f) * 0.5f, v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 vp = WorldToViewportPoint(position);
            return new Vector3(vp.x * Screen.width, vp.y * Screen.height, vp.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfWidth;
            float halfHeight;
            HalfExtents(out halfWidth, out halfHeight);
            float w = orthographic ? 1f : position.z;
            Vector3 v = new Vector3((position.x * 2f - 1f) * halfWidth * w, (position.y * 2f - 1f) * halfHeight * w, position.z);
            return transform.position + transform.rotation * v;
        }

        /// <summary>
        /// The ray from the near clip plane through the viewport point (z is ignored).
        /// </summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction;
            if (orthographic)
            {
                direction = transform.forward;
            }
            else
            {
                float halfWidth;
                float halfHeight;
                HalfExtents(out halfWidth, out halfHeight);
                direction = transform.rotation * new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, 1f);
            }
            return new Ray(near, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));
        }
    }

    public class GUIElement : Behaviour
    {
    }

    /// <summary>
    /// A screen-space texture; pixelInset is its rectangle in screen pixels.
    /// </summary>
    public class GUITexture : GUIElement
    {
        public Rect pixelInset { get; }
    }

    public class GUILayer : Behaviour
    {
        /// <summary>
        /// The topmost (greatest transform z) enabled GUITexture on an active object, on a layer this camera renders,
        /// whose pixelInset contains the screen position; null when there is none.
        /// </summary>
        public GUIElement HitTest(Vector3 screenPosition)
        {
            Camera cam = GetComponent<Camera>();
            int mask = cam != null ? cam.cullingMask : -1;
            GUITexture best = null;
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy || (mask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    GUITexture texture = c as GUITexture;
                    if (texture == null || texture.destroyed || !texture.enabled) continue;
                    if (!texture.pixelInset.Contains(new Vector2(screenPosition.x, screenPosition.y))) continue;
                    if (best == null || go.transform.position.z > best.transform.position.z) best = texture;
                }
            }
            return best;
        }
    }
}
