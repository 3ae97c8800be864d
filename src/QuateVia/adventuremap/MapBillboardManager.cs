/*
 * Drives every registered MapBillboard from one place: LateUpdate turns visible billboards toward
 * the main camera, and a CullingGroup with one bounding sphere per billboard sets their IsVisible.
 * Registering or unregistering only flags a rebuild, and the next LateUpdate rewrites the spheres
 * from the list. Sphere i stands for billboards[i] as of the last rebuild, which is how culling
 * events are mapped back to billboards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class MapBillboardManager : MonoBehaviour
    {
        private static MapBillboardManager _instance;

        private Camera mainCam;
        private CullingGroup cullingGroup;
        private BoundingSphere[] cullingSpheres;
        private List<MapBillboard> billboards = new List<MapBillboard>();
        private bool rebuildCulling;
        /// <summary>
        /// List size at the last rebuild; it bounds the coroutine's loop.
        /// </summary>
        private int billboardCount;

        public static bool HasInstance => _instance != null;
        public static MapBillboardManager Instance => _instance;

        private void Awake()
        {
            _instance = this;

            mainCam = Camera.main;
            // Without a main camera the manager disables itself and creates no culling group.
            if (mainCam == null)
            {
                Debug.LogError("Couldn't find main camera for billboards!");
                enabled = false;
                return;
            }
            cullingGroup = new CullingGroup();
            cullingGroup.targetCamera = mainCam;
            cullingGroup.onStateChanged = CullingStateChanged;
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
            if (cullingGroup != null)
            {
                // CullingGroup holds native resources and has to be disposed.
                cullingGroup.Dispose();
                cullingGroup = null;
            }
        }

        public void RegisterBillboard(MapBillboard b)
        {
            if (!billboards.Contains(b))
            {
                billboards.Add(b);
                rebuildCulling = true;
                // Faces the camera at once instead of waiting for LateUpdate.
                b.UpdateBillboard(mainCam, 0f);
            }
        }

        public void UnregisterBillboard(MapBillboard b)
        {
            billboards.Remove(b);
            // Flags a rebuild even when b was not registered.
            rebuildCulling = true;
        }

        void RebuildCulling()
        {
            if (cullingSpheres == null || cullingSpheres.Length < billboards.Count)
            {
                // Capacity grows to a power of two, at least 64, so 70 billboards give 128. The
                // new array is handed to the group again.
                int newLength = Mathf.Max(64, Mathf.NextPowerOfTwo(billboards.Count));
                cullingSpheres = new BoundingSphere[newLength];
                cullingGroup.SetBoundingSpheres(cullingSpheres);
            }
            for (int i = 0; i < billboards.Count; ++i)
            {
                MapBillboard b = billboards[i];
                // Positions are captured only here, so a billboard moved later keeps its old
                // sphere until the next rebuild.
                cullingSpheres[i] = new BoundingSphere(b.transform.position, b.cullingRadius);
            }
            cullingGroup.SetBoundingSphereCount(billboards.Count);
            billboardCount = billboards.Count;
            rebuildCulling = false;
            // Each rebuild starts its own coroutine to refresh visibility for all spheres.
            StartCoroutine(UpdateCulling());
        }

        private void LateUpdate()
        {
            if (cullingGroup != null && rebuildCulling)
            {
                RebuildCulling();
            }

            // Hidden billboards are skipped, so they neither turn nor spin.
            for (int i = 0; i < billboards.Count; ++i)
            {
                MapBillboard b = billboards[i];
                if (b.IsVisible)
                    b.UpdateBillboard(mainCam, Time.deltaTime);
            }
        }

        IEnumerator UpdateCulling()
        {
            // Waits two frames, then sets each billboard straight from the group's current
            // visibility instead of relying only on state-change events.
            yield return null;
            yield return null;

            // The list may change during the wait, so the loop stops at the smaller count.
            int count = Mathf.Min(billboardCount, billboards.Count);
            for (int i = 0; i < count; ++i)
            {
                billboards[i].IsVisible = cullingGroup.IsVisible(i);
            }
        }

        private void CullingStateChanged(CullingGroupEvent evt)
        {
            // Ignores events whose index is past the end of the list, which can shrink before the
            // next rebuild.
            if (billboards.Count <= evt.index)
                return;
            
            var bb = billboards[evt.index];

            if (evt.hasBecomeInvisible)
            {
                bb.IsVisible = false;
            }
            else if (evt.hasBecomeVisible)
            {
                bb.IsVisible = true;
            }
        }
    }
}
