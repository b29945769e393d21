// Stand-in for the Unity engine's asset loading: asset bundles and the game's addressable assets,
// both read from placeholder files in the outline format (see the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly List<(string path, GameObject asset)> assets;

        AssetBundle(string name, List<(string, GameObject)> assets)
        {
            this.name = name;
            this.assets = assets;
        }

        public static AssetBundle LoadFromFile(string path) =>
            File.Exists(path) ? new AssetBundle(Path.GetFileName(path), Outline.Read(path)) : null;

        public string[] GetAllAssetNames() => assets.Select(a => a.path.ToLowerInvariant()).ToArray();

        public T LoadAsset<T>(string name) where T : Object =>
            assets.FirstOrDefault(a => string.Equals(a.path, name, StringComparison.OrdinalIgnoreCase)).asset as T;
    }

    // One object a line: its name, then optionally ':' and its components, each followed by its
    // field=value words. Two spaces of indent per level; '#' starts a comment line.
    internal static class Outline
    {
        public static List<(string, GameObject)> Read(string path)
        {
            var assets = new List<(string, GameObject)>();
            var parents = new List<GameObject>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int level = (line.Length - line.TrimStart(' ').Length) / 2;
                string[] parts = line.Trim().Split(':', 2);
                string key = parts[0].Trim();
                var g = new GameObject(Path.GetFileNameWithoutExtension(key), (SceneManagement.Scene)null);
                Component last = null;
                foreach (string word in parts.Length > 1 ? parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0])
                {
                    if (word.Contains('=')) Set(last, word.Split('=', 2));
                    else last = g.Add((Component)Activator.CreateInstance(TypeNamed(word), true));
                }
                parents.RemoveRange(level, parents.Count - level);
                if (level == 0) assets.Add((key, g));
                else g.transform.SetParentRaw(parents[level - 1].transform);
                parents.Add(g);
            }
            return assets;
        }

        static Type TypeNamed(string name) =>
            typeof(Outline).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t))
            ?? throw new InvalidDataException("No component type " + name);

        static void Set(Component c, string[] pair)
        {
            FieldInfo f = c.GetType().GetField(pair[0]) ?? throw new InvalidDataException("No field " + pair[0] + " on " + c.GetType().Name);
            f.SetValue(c, Convert.ChangeType(pair[1], f.FieldType, CultureInfo.InvariantCulture));
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
    }

    /// <summary>The game's addressable assets, from the catalog file beside the program.</summary>
    public static class Addressables
    {
        static List<(string key, GameObject asset)> catalog;
        static readonly Dictionary<string, Object> others = new Dictionary<string, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key)
        {
            catalog ??= Outline.Read(Path.Combine(AppContext.BaseDirectory, "catalog"));
            GameObject asset = catalog.FirstOrDefault(a => a.key == key).asset ?? throw new KeyNotFoundException("InvalidKeyException: no addressable asset " + key);
            if (asset is T found) return new AsyncOperationHandle<T>(found);
            if (!others.TryGetValue(key, out Object blank))
            {
                others[key] = blank = (Object)Activator.CreateInstance(typeof(T), true);
                blank.name = key;
            }
            return new AsyncOperationHandle<T>((T)(object)blank);
        }
    }
}
