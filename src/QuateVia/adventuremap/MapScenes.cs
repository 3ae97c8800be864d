using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Contains the list of scenes available, such as worlds or minigame levels
    /// </summary>
    [CreateAssetMenu(menuName = "Adventure Map/Map Scenes List")]
    public class MapScenes : ScriptableObject
    {
        [Header("All these need to be included in build settings!")]
        public SceneField[] sceneAssets;

        public bool HasScene(string sceneName)
        {
            // Null or empty names return false before the list is scanned.
            if (string.IsNullOrEmpty(sceneName)) return false;
            foreach (SceneField s in sceneAssets)
            {
                // Matching ignores case, so "World1" and "world1" count as the same scene.
                if (sceneName.EqualsIgnoreCase(s))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
