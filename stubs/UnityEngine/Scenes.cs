// Stand-in for Unity's scene management: own code for the headless run, not Unity's.
// A scene is what the builder that the host registered under its name creates; loads run at the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only isDone is kept here; Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {

        public bool isDone { get; private set; }

        internal void Complete()
        {
            isDone = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal class SceneData
    {
        public string name;
        public int handle;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    /// <summary>
    /// Only name, handle, isLoaded and the root objects are kept here; Unity's Scene also has
    /// members such as path, buildIndex, rootCount and isDirty.
    /// </summary>
    public struct Scene
    {
        internal SceneData data;

        public string name
        {
            get { return data == null ? null : data.name; }
        }

        public int handle
        {
            get { return data == null ? 0 : data.handle; }
        }

        public bool isLoaded
        {
            get { return data != null && data.isLoaded; }
        }

        public bool IsValid()
        {
            return data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            return data == null ? new GameObject[0] : data.roots.ToArray();
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).data == data;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    /// <summary>
    /// Scenes load only asynchronously in this stub; Unity's SceneManager also has LoadScene,
    /// CreateScene, MoveGameObjectToScene and other members.
    /// </summary>
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static SceneData active;
        private static SceneData building;
        private static SceneData dontDestroyOnLoad;
        private static int nextHandle = 1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount
        {
            get { return loaded.Count; }
        }

        private static Scene Wrap(SceneData data)
        {
            Scene s = new Scene();
            s.data = data;
            return s;
        }

        private static SceneData Active()
        {
            if (active == null)
            {
                active = new SceneData { name = "Untitled", handle = nextHandle++, isLoaded = true };
                loaded.Add(active);
            }
            return active;
        }

        public static Scene GetActiveScene()
        {
            return Wrap(Active());
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !loaded.Contains(scene.data)) return false;
            Scene previous = Wrap(active);
            active = scene.data;
            if (activeSceneChanged != null) activeSceneChanged(previous, scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return Wrap(loaded[index]);
        }

        /// <summary>
        /// Only an exact name matches here; Unity also accepts the scene's path.
        /// </summary>
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in loaded)
            {
                if (d.name == name) return Wrap(d);
            }
            return new Scene();
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Action builder;
            if (sceneName == null || !builders.TryGetValue(sceneName, out builder))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            Engine.RunAtFrameStart(() =>
            {
                Load(sceneName, builder, mode);
                operation.Complete();
            });
            return operation;
        }

        private static void Load(string sceneName, Action builder, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData d in loaded.ToArray()) Unload(d);
                active = null;
            }
            SceneData data = new SceneData { name = sceneName, handle = nextHandle++ };
            loaded.Add(data);
            if (active == null) active = data;
            building = data;
            Engine.deferAwake++;
            try
            {
                builder();
            }
            finally
            {
                Engine.deferAwake--;
                building = null;
            }
            data.isLoaded = true;
            Engine.FlushDeferred();
            if (sceneLoaded != null) sceneLoaded(Wrap(data), mode);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.data == null || !loaded.Contains(scene.data) || loaded.Count == 1) return null;
            AsyncOperation operation = new AsyncOperation();
            Engine.RunAtFrameStart(() =>
            {
                Unload(scene.data);
                if (active == scene.data) active = loaded.Count > 0 ? loaded[0] : null;
                operation.Complete();
            });
            return operation;
        }

        private static void Unload(SceneData data)
        {
            foreach (GameObject go in data.roots.ToArray()) Engine.DestroyNow(go);
            data.isLoaded = false;
            loaded.Remove(data);
            if (sceneUnloaded != null) sceneUnloaded(Wrap(data));
        }

        internal static void AddRoot(GameObject go)
        {
            AddRoot(go, Wrap(building ?? Active()));
        }

        internal static void AddRoot(GameObject go, Scene scene)
        {
            go.sceneInternal = scene.data == null ? Wrap(building ?? Active()) : scene;
            go.sceneInternal.data.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            if (go.sceneInternal.data != null) go.sceneInternal.data.roots.Remove(go);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject go)
        {
            if (dontDestroyOnLoad == null) dontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", handle = -1, isLoaded = true };
            RemoveRoot(go);
            AddRoot(go, Wrap(dontDestroyOnLoad));
        }

        internal static void Register(string sceneName, Action builder)
        {
            builders[sceneName] = builder;
        }

        internal static void Reset()
        {
            builders.Clear();
            loaded.Clear();
            active = null;
            building = null;
            dontDestroyOnLoad = null;
        }
    }
}
