// Stand-in for Unity's AssetBundle. A bundle's bytes are UTF-8 text, one asset name per line, each followed by
// its indented description if it has one: lines starting with "|" are a text asset's lines, other lines describe
// a prefab (see Prefab.cs). A described asset loads as that text or prefab (outside the scene), a bare name as a
// blank placeholder of the requested type (art), an unlisted name as null. Lines starting with "#" are comments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly List<string> names = new List<string>();
        readonly Dictionary<string, List<string>> descriptions = new Dictionary<string, List<string>>();
        readonly Dictionary<string, Object> built = new Dictionary<string, Object>();
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var b = new AssetBundle();
            using var r = new StringReader(Encoding.UTF8.GetString(binary).TrimStart('\uFEFF'));
            for (string l; (l = r.ReadLine()) != null;)
                if (l.Trim().Length == 0 || l[0] == '#') continue;
                else if (char.IsWhiteSpace(l[0])) b.descriptions[b.names[^1]].Add(l.Trim());
                else { b.names.Add(l.Trim()); b.descriptions[l.Trim()] = new List<string>(); }
            return b;
        }
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            if (!descriptions.TryGetValue(name, out var lines)) return null;
            if (lines.Count == 0) return Blank(type, name);
            if (!built.TryGetValue(name, out var asset))
                built[name] = asset = lines[0].StartsWith("|") ? new TextAsset(string.Join("\n", lines.Select(l => l.Substring(1)))) { name = name }
                    : Prefab.Build(name, lines, LoadAsset);
            return asset is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.comps.FirstOrDefault(type.IsInstanceOfType) : type.IsInstanceOfType(asset) ? asset : null;
        }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest(LoadAsset(name, typeof(T)));
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest(LoadAsset(name, typeof(Object)));
        public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest(names.Select(n => Blank(typeof(Object), n)).FirstOrDefault());

        static Object Blank(Type type, string name)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var g = new GameObject(name) { isAsset = true };
                EngineLoop.objects.Remove(g);
                if (typeof(Component).IsAssignableFrom(type) && type != typeof(Transform)) return g.AddComponent(type);
                return g;
            }
            var o = type == typeof(Texture) ? new Texture2D() : (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }
    public class AssetBundleRequest : ResourceRequest
    {
        internal AssetBundleRequest(Object asset) : base(asset) { }
    }
}
