// Stand-in for UnityEngine (engine core): Resources (loads text assets from a folder; missing sprites are blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Loads only text files with the listed extensions from RootFolder, falling back to a
    /// case-insensitive name match. Results are cached by type and path until RootFolder changes or
    /// unused assets are unloaded. A Sprite request gets a blank placeholder, where Unity returns
    /// null for a missing asset.
    /// </summary>
    public static class Resources
    {
        static string s_Root;
        static readonly string[] s_TextExtensions = { ".xml", ".txt", ".json", ".csv", ".bytes", ".html", ".htm", ".yaml" };
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        /// <summary>The folder Resources.Load reads (default: the program folder's "Resources").</summary>
        public static string RootFolder
        {
            get => s_Root ?? Path.Combine(AppContext.BaseDirectory, "Resources");
            set { s_Root = value; s_Cache.Clear(); }
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            Type want = systemTypeInstance ?? typeof(Object);
            string key = want.FullName + "|" + path;
            if (s_Cache.TryGetValue(key, out Object cached) && cached) return cached;

            Object result = null;
            if (want.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path, s_TextExtensions);
                if (file != null) result = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            if (result == null && want == typeof(Sprite))
                result = Sprite.CreatePlaceholder(Path.GetFileName(path));
            if (result != null) s_Cache[key] = result;
            return result;
        }

        static string FindFile(string path, string[] extensions)
        {
            string root = RootFolder;
            if (!Directory.Exists(root)) return null;
            string basePath = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
            foreach (string ext in extensions)
                if (File.Exists(basePath + ext)) return basePath + ext;
            // Names are case-insensitive in the engine's resource folders.
            string dir = Path.GetDirectoryName(basePath);
            if (dir == null || !Directory.Exists(dir)) return null;
            string name = Path.GetFileName(basePath);
            foreach (string f in Directory.GetFiles(dir))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                if (Array.IndexOf(extensions, ext) >= 0 && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                    return f;
            }
            return null;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => new List<Object>(EngineLoop.EnumerateObjects(type, true, true)).ToArray();

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            s_Cache.Clear();
            op.Complete();
            return op;
        }
    }
}
