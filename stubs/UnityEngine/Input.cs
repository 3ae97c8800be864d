// Stand-in for Unity's input, cursor, screen and layer settings: own code for the headless run, not Unity's.
// The host feeds the state between frames (see Host); scripts read it as they would read Unity's Input.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Escape,
        A, L, N, Y, F12,
        RightShift, LeftShift, RightAlt, LeftAlt,
        Mouse0, Mouse1, Mouse2, Space, Return
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> fed = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static string typed = "";
        private static string fedTyped = "";
        private static Vector3 fedMousePosition;

        public static Vector3 mousePosition { get; private set; }

        public static string inputString
        {
            get { return typed; }
        }

        public static bool anyKey
        {
            get { return held.Count > 0; }
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key) && !heldLastFrame.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !held.Contains(key) && heldLastFrame.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        /// <summary>
        /// An axis that was never fed gives 0 here. Unity instead throws an ArgumentException for
        /// an axis name that is not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        internal static void Feed(KeyCode key, bool down)
        {
            if (down) fed.Add(key);
            else fed.Remove(key);
        }

        internal static void FeedMouse(Vector3 position)
        {
            fedMousePosition = position;
        }

        internal static void FeedText(string text)
        {
            fedTyped += text;
        }

        internal static void FeedAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        internal static void BeginFrame()
        {
            held.Clear();
            held.UnionWith(fed);
            mousePosition = fedMousePosition;
            typed = fedTyped;
            fedTyped = "";
        }

        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
        }

        internal static void Reset()
        {
            held.Clear();
            heldLastFrame.Clear();
            fed.Clear();
            axes.Clear();
            typed = fedTyped = "";
            fedMousePosition = Vector3.zero;
            mousePosition = Vector3.zero;
        }
    }

    public enum CursorMode
    {
        Auto
    }

    public static class Cursor
    {
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }

        /// <summary>
        /// Only stores the texture and hotspot so they can be read back, and ignores cursorMode.
        /// Unity changes the cursor shown on screen.
        /// </summary>
        public static void SetCursor(Texture2D cursorTexture, Vector2 hotspot, CursorMode cursorMode)
        {
            texture = cursorTexture;
            Cursor.hotspot = hotspot;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, unlike Unity, which reports the current size of the screen or game
        /// window.
        /// </summary>
        public static int width { get; } = 1280;
        public static int height { get; } = 720;
    }

    public static class SystemInfo
    {
        public static int processorCount
        {
            get { return System.Environment.ProcessorCount; }
        }
    }

    public struct LayerMask
    {
        private static readonly string[] names = new string[32];
        private int mask;

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        public int value
        {
            get { return mask; }
        }

        public static implicit operator int(LayerMask layerMask)
        {
            return layerMask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask result = new LayerMask();
            result.mask = intVal;
            return result;
        }

        public static int NameToLayer(string layerName)
        {
            return System.Array.IndexOf(names, layerName);
        }

        internal static void SetName(int layer, string layerName)
        {
            names[layer] = layerName;
        }
    }
}
