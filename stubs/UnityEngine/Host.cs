// Stand-in for Unity's host side: what the program that plays the scripts does (frames, input, scenes,
// the serializer's field values, pause and quit). Only the host and the tests use it; the game's scripts never do.
using System;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static TextWriter output = Console.Out;

        public static TextWriter Output
        {
            get { return output; }
            set { output = value; }
        }

        public static bool HasQuit { get; private set; }

        public static string PersistentDataPath
        {
            get { return Application.persistentDataPath; }
            set { Application.persistentDataPath = value; }
        }

        /// <summary>
        /// Registers the builder that creates a scene's objects, as the scene file would.
        /// </summary>
        public static void RegisterScene(string sceneName, Action builder)
        {
            SceneManager.Register(sceneName, builder);
        }

        public static void RegisterResource(string path, Object asset)
        {
            Resources.Register(path, asset);
        }

        /// <summary>
        /// The project's script execution order: scripts with a lower order get their messages first, 0 being the default.
        /// </summary>
        public static void SetExecutionOrder(Type script, int order)
        {
            Engine.executionOrder[script] = order;
        }

        /// <summary>
        /// The height of the one open walkable plane that navigation uses.
        /// </summary>
        public static void SetWalkablePlane(float height)
        {
            UnityEngine.AI.NavMesh.PlaneHeight = height;
        }

        public static void SetLayerName(int layer, string layerName)
        {
            LayerMask.SetName(layer, layerName);
        }

        /// <summary>
        /// Sets a field as Unity's serializer would, private ones included.
        /// </summary>
        public static void Set(object target, string fieldName, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, fieldName);
        }

        /// <summary>
        /// Wires an event to a method of a target object (with a constant argument, if given), as the inspector does;
        /// Instantiate copies it, pointing at the copy.
        /// </summary>
        public static void AddPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, Object target, string methodName, object argument = null)
        {
            unityEvent.AddPersistentCall(target, methodName, argument);
        }

        /// <summary>
        /// Makes the object a prefab asset: out of every scene, not run, and instantiated active.
        /// </summary>
        public static GameObject MakePrefab(GameObject gameObject)
        {
            gameObject.SetActive(false);
            gameObject.isPrefab = true;
            Object.DontDestroyOnLoad(gameObject);
            return gameObject;
        }

        public static void Frame(float seconds = 1f / 60f)
        {
            if (!HasQuit) Engine.Frame(seconds);
        }

        public static void Frames(int count, float seconds = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Frame(seconds);
        }

        /// <summary>
        /// The colours of the particles the system shows now, as the player would see them.
        /// </summary>
        public static Color32[] ParticleColors(ParticleSystem system)
        {
            return system.particles.ConvertAll(p => p.color).ToArray();
        }

        public static void MouseMove(float x, float y)
        {
            Input.FeedMouse(new Vector3(x, y, 0f));
        }

        public static void MouseButton(int button, bool down)
        {
            Input.Feed(KeyCode.Mouse0 + button, down);
        }

        public static void Key(KeyCode key, bool down)
        {
            Input.Feed(key, down);
        }

        public static void Type(string text)
        {
            Input.FeedText(text);
        }

        public static void Axis(string axisName, float value)
        {
            Input.FeedAxis(axisName, value);
        }

        /// <summary>
        /// The operating system pauses or resumes the application.
        /// </summary>
        public static void Pause(bool paused)
        {
            Engine.SendToAll("OnApplicationPause", paused);
        }

        /// <summary>
        /// The application quits, as when the operating system closes it.
        /// </summary>
        public static void Quit()
        {
            if (HasQuit) return;
            Application.isQuitting = true;
            Engine.SendToAll("OnApplicationQuit", null);
            HasQuit = true;
        }

        /// <summary>
        /// Forgets every object, scene, input and time, as a fresh start of the player would.
        /// </summary>
        public static void Reset()
        {
            Engine.Reset();
            SceneManager.Reset();
            Resources.Reset();
            Input.Reset();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0f;
            Time.timeScale = 1f;
            UnityEngine.AI.NavMesh.PlaneHeight = 0f;
            Application.isQuitting = false;
            HasQuit = false;
        }
    }
}
