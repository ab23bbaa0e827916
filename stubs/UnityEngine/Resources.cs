// Stand-in for Unity's Resources (files under Resources/ beside the running assembly; a prefab is a .prefab file
// of Prefab.cs lines) and its serializer rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('\\', '/').TrimStart('/'));
            if (!typeof(TextAsset).IsAssignableFrom(type) && type != typeof(Object) && File.Exists(file + ".json"))
            {
                var o = (Object)JsonConvert.DeserializeObject(File.ReadAllText(file + ".json"), type, UnitySerializer.Settings);
                if (o != null) o.name = Path.GetFileName(file);
                return o;
            }
            if ((type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)) && File.Exists(file + ".prefab"))
            {
                var prefab = Prefab.Build(Path.GetFileName(file), File.ReadLines(file + ".prefab").Select(l => l.Trim()).Where(l => l != ""), Load);
                return type == typeof(GameObject) ? prefab : prefab.comps.FirstOrDefault(type.IsInstanceOfType);
            }
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            // Only .txt, .xml, .bytes and .json files load as a TextAsset here, whereas Unity also
            // accepts other text extensions such as .csv and .yaml.
            foreach (var ext in new[] { ".txt", ".xml", ".bytes", ".json" })
                if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(file) };
            return null;
        }
        /// <summary>
        /// The asset is loaded at once, before the request is returned, while Unity loads it over
        /// later frames.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load(path, typeof(T)));
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset) { this.asset = asset; }
        public Object asset { get; }
    }

    /// <summary>Unity's serializer rules for Newtonsoft.Json: fields only, public or [SerializeField], not [NonSerialized].</summary>
    internal class UnitySerializer : DefaultContractResolver
    {
        static readonly UnitySerializer Instance = new UnitySerializer();
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = Instance };
        protected override List<MemberInfo> GetSerializableMembers(Type type)
        {
            var r = new List<MemberInfo>(); var seen = new HashSet<string>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && seen.Add(f.Name)) r.Add(f);
            return r;
        }
        /// <summary>As Unity's serializer, a loaded object never holds null strings, arrays, lists or [Serializable] class fields.</summary>
        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var c = base.CreateObjectContract(objectType);
            c.OnDeserializedCallbacks.Add((o, _) => Fill(o, 0));
            return c;
        }
        internal static void Fill(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Instance.GetSerializableMembers(o.GetType()).OfType<FieldInfo>().Where(f => f.GetValue(o) == null))
            {
                var t = f.FieldType;
                var v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t)
                    : t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) ? Activator.CreateInstance(t, true) : null;
                f.SetValue(o, v);
                if (v != null && !(v is string) && !(v is System.Collections.IEnumerable)) Fill(v, depth + 1);
            }
        }
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Readable = p.Writable = true;
            return p;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, UnitySerializer.Settings);
    }
}
