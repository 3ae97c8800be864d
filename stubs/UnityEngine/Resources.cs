// Stand-in for Unity's assets and Resources: own code for the headless run, not Unity's.
// Resources.Load finds what the host registered under a path, else a file under the program's Resources/ folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// ScriptableObject has an empty body in this stub, while Unity's class also offers members
    /// such as CreateInstance.
    /// </summary>
    public class ScriptableObject : Object
    {
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(data); }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Reads the size from a PNG file's header; the pixels are not decoded (nothing is drawn here).
        /// </summary>
        internal static Texture2D FromPng(byte[] png)
        {
            if (png.Length < 24) return new Texture2D(0, 0);
            int w = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
            int h = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
            return new Texture2D(w, h);
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        public static string RootFolder { get; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object found;
            if (registered.TryGetValue(path, out found) && systemTypeInstance.IsInstanceOfType(found)) return found;
            string folder = Path.Combine(RootFolder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(folder)) return null;
            foreach (string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
            {
                Object asset = null;
                // Only files ending in .png become textures here, and only their size is read;
                // Unity also imports other image formats, such as JPEG, as textures.
                if (systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) && file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    asset = Texture2D.FromPng(File.ReadAllBytes(file));
                }
                else if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && !file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    asset = new TextAsset(File.ReadAllBytes(file));
                }
                if (asset != null)
                {
                    asset.name = Path.GetFileName(path);
                    return asset;
                }
            }
            return null;
        }

        internal static void Register(string path, Object asset)
        {
            registered[path] = asset;
        }

        internal static void Reset()
        {
            registered.Clear();
        }
    }
}
