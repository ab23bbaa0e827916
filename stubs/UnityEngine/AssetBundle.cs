// Stand-in for Unity's AssetBundle. A bundle's bytes are UTF-8 text, one asset name per line; each
// listed asset loads as a blank placeholder of the requested type (a GameObject prefab asset is an
// empty object outside the scene), an unlisted name as null.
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
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var b = new AssetBundle();
            using var r = new StringReader(Encoding.UTF8.GetString(binary).TrimStart('\uFEFF'));
            for (string l; (l = r.ReadLine()) != null;) if (l.Trim().Length > 0) b.names.Add(l.Trim());
            return b;
        }
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type) => names.Contains(name) ? Blank(type, name) : null;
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
