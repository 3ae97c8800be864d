using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Returns the cameras whose culling mask includes the object's layer, ordered by depth.
        /// With includeInactive, cameras that are disabled or on inactive objects in the loaded scenes are included too.
        /// </summary>
        public static List<Camera> RenderingCameras(this GameObject gameObject, bool includeInactive)
        {
            // Camera.allCameras holds only enabled cameras; copying it into a new list lets
            // RemoveAll and Sort work without touching Unity's array.
            List<Camera> cameras = new List<Camera>(Camera.allCameras);
            if (includeInactive)
            {
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    foreach (GameObject root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                    {
                        foreach (Camera cam in root.GetComponentsInChildren<Camera>(true))
                        {
                            // Enabled cameras are found again by the scene walk, so Contains keeps
                            // each camera in the list once.
                            if (!cameras.Contains(cam)) cameras.Add(cam);
                        }
                    }
                }
            }

            // Layers run 0 to 31, so the bit fits an int: layer 5 gives 32.
            int layerBit = 1 << gameObject.layer;
            cameras.RemoveAll(cam => (cam.cullingMask & layerBit) == 0);
            // The sort is not stable, so cameras of equal depth may come out in any order.
            cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
            return cameras;
        }

        /// <summary>
        /// The active object named so, or else the first whose name starts with the name (a clone or a numbered copy).
        /// </summary>
        public static GameObject FindApproximate(string name)
        {
            GameObject exact = GameObject.Find(name);
            if (exact != null)
                return exact;
            // The search order is not defined, so when several names match, which one is returned
            // is not fixed. An empty name matches every object.
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
            {
                if (t.gameObject.activeInHierarchy && t.name.StartsWith(name))
                    return t.gameObject;
            }
            return null;
        }
    }
}
