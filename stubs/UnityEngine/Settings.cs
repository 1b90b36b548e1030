// Stand-in for Unity's scene loading, Resources, layers, PlayerPrefs and keyboard Input: each answers from a table that
// the host fills (the scenes it registers, the assets it names, the layer names) or from a file (PlayerPrefs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadAtEndOfFrame(sceneName, null);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.LoadAtEndOfFrame(sceneName, op);
            return op;
        }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>The host's part: what Resources.Load answers for a path. A GameObject is kept as a template.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) { go.asset = true; go.dontDestroy = true; }
            assets[path] = asset;
        }
        /// <summary>
        /// Answers only paths given to Register, with null for any other; Unity looks the path up
        /// among the assets in Resources folders and also gives null when none is found.
        /// </summary>
        public static Object Load(string path) => assets.TryGetValue(path, out var a) ? a : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public struct LayerMask
    {
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Engine.Layers, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Engine.Layers[layer] : "";
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BallSnatch", "playerprefs.txt");

        /// <summary>The file the prefs are kept in across runs (tests point it at a temporary one).</summary>
        public static string Path { get => path; set { path = value; prefs = null; } }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (!File.Exists(path)) return prefs;
                foreach (var line in File.ReadAllLines(path))
                {
                    var p = line.Split('\t');
                    if (p.Length < 3) continue;
                    prefs[p[1]] = p[0] == "i" ? int.Parse(p[2], CultureInfo.InvariantCulture)
                        : p[0] == "f" ? float.Parse(p[2], CultureInfo.InvariantCulture) : (object)string.Join("\t", p.Skip(2));
                }
                return prefs;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            File.WriteAllLines(path, Prefs.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + kv.Key + "\t"
                + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
        }
        /// <summary>
        /// Each set rewrites the whole file at once through Save; Unity's PlayerPrefs keeps changes
        /// in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Prefs[key] = value; Save(); }

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
    }

    public enum KeyCode { None, Backspace, Space, Plus, Backslash, G, R, F1, F2 }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), wasDown = new HashSet<KeyCode>();

        /// <summary>The host's part: holds a key down (true) or lets it go (false).</summary>
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) down.Add(key); else down.Remove(key); }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key) && !wasDown.Contains(key);
        internal static void EndFrame() { wasDown.Clear(); wasDown.UnionWith(down); }
        internal static void Reset() { down.Clear(); wasDown.Clear(); }
    }
}
