// Stand-in for UnityEngine (assets and scenes): Resources from registered factories and embedded text, TextAsset, SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset(string text) { content = text ?? ""; }
        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<Object>> factories = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        // Host/game side: registers the asset at path; the factory runs once, in asset mode, on first Load.
        public static void Register(string path, Func<Object> factory)
        {
            factories[path] = factory;
            cache.Remove(path);
        }

        internal static void ClearCache() { cache.Clear(); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Engine.EnsureInit();
            return Pick(Asset(path), systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
            return list.ToArray();
        }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            Engine.EnsureInit();
            string prefix = path.TrimEnd('/');
            var keys = new List<string>(factories.Keys);
            keys.Sort(StringComparer.Ordinal);
            var list = new List<Object>();
            foreach (string k in keys)
                if (prefix.Length == 0 || k == prefix || k.StartsWith(prefix + "/", StringComparison.Ordinal))
                    if (Pick(Asset(k), systemTypeInstance) is Object o) list.Add(o);
            return list.ToArray();
        }

        static Object Pick(Object asset, Type type)
        {
            if (asset == null) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            return null;
        }

        /// <summary>
        /// Assets come only from registered factories or from text embedded in the assembly, not
        /// from Resources folders as in Unity.
        /// </summary>
        static Object Asset(string path)
        {
            if (cache.TryGetValue(path, out Object cached) && cached) return cached;
            Object made = null;
            if (factories.TryGetValue(path, out Func<Object> factory))
            {
                Engine.assetDepth++;
                try { made = factory(); }
                finally { Engine.assetDepth--; }
            }
            else
            {
                string text = EmbeddedText(path);
                if (text != null) made = new TextAsset(text) { name = Path.GetFileName(path) };
            }
            if (made != null) cache[path] = made;
            return made;
        }

        // Reads the Game assembly's embedded resource "Resources/<path>.json" (or .txt).
        static string EmbeddedText(string path)
        {
            Assembly asm = typeof(Resources).Assembly;
            string want = "Resources." + path.Replace('/', '.').Replace('\\', '.');
            foreach (string ext in new[] { ".json", ".txt" })
                foreach (string n in asm.GetManifestResourceNames())
                {
                    string norm = n.Replace('/', '.').Replace('\\', '.');
                    if (norm == want + ext || norm.EndsWith("." + want + ext, StringComparison.Ordinal))
                        using (var r = new StreamReader(asm.GetManifestResourceStream(n))) return r.ReadToEnd();
                }
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        // Host hook: builds the objects of the scene (name, or build index as a string); runs inside Engine.BuildScene.
        public static Action<string> sceneBuilder;
        static Scene active = new Scene { name = "", buildIndex = 0 };

        public static void LoadScene(int sceneBuildIndex) { Engine.pendingScene = sceneBuildIndex.ToString(); }
        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }
        public static Scene GetActiveScene() { return active; }

        internal static void SetActive(string scene)
        {
            // A scene loaded by name gets build index -1, and one loaded by index gets its number
            // as its name. Unity reports the scene's real name and build index either way.
            active = new Scene { name = scene, buildIndex = int.TryParse(scene, out int i) ? i : -1 };
        }
    }
}
