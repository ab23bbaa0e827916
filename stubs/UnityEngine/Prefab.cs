// Stand-in for Unity's prefab assets: a prefab is built, when its bundle or Resources file loads it, from a plain
// description of the tree, one line each:
//   Path/To/Child:Component,Component       the child (made along the path) with those components; ":X" is the root
//   Path:Component#Field=value              an inspector value of that component ("GameObject#active=false" too)
// A value is parsed by the field's type: text, number, bool or enum name; "&Name" an asset of the same bundle (or a
// Resources path); any other type is JSON. Fields the inspector leaves alone are filled as Unity's deserialiser
// leaves them (no null strings, arrays, lists or [Serializable] classes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
namespace UnityEngine
{
    internal static class Prefab
    {
        internal static GameObject Build(string name, IEnumerable<string> lines, Func<string, Type, Object> asset)
        {
            var root = new GameObject(name) { isAsset = true };
            var made = new List<GameObject> { root };
            foreach (var line in lines)
            {
                var colon = line.IndexOf(':');
                var node = Node(root, line.Substring(0, colon), made);
                var rest = line.Substring(colon + 1);
                var hash = rest.IndexOf('#');
                if (hash < 0)
                {
                    foreach (var type in rest.Split(',').Select(t => t.Trim()).Where(t => t != ""))
                        UnitySerializer.Fill(node.AddComponent(TypeOf(type)), 0);
                    continue;
                }
                var eq = rest.IndexOf('=', hash);
                var typeName = rest.Substring(0, hash);
                object target = typeName == "GameObject" ? node : node.comps.FirstOrDefault(c => c.GetType() == TypeOf(typeName));
                if (target == null) throw new FormatException($"{name}: {line}: no such component");
                var field = Field(target.GetType(), rest.Substring(hash + 1, eq - hash - 1));
                field.SetValue(target, Value(field.FieldType, rest.Substring(eq + 1), asset));
            }
            EngineLoop.objects.RemoveAll(made.Contains);
            EngineLoop.behaviours.RemoveAll(b => made.Contains(b.gameObject));
            return root;
        }

        static GameObject Node(GameObject root, string path, List<GameObject> made)
        {
            var t = root.transform;
            foreach (var part in path.Split('/').Where(p => p != ""))
            {
                var next = t.children.FirstOrDefault(c => c.name == part);
                if (next == null) { var g = new GameObject(part); made.Add(g); next = g.transform; next.parentT = t; t.children.Add(next); }
                t = next;
            }
            return t.gameObject;
        }

        static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
            throw new MissingFieldException(type.Name, name);
        }

        static object Value(Type type, string text, Func<string, Type, Object> asset)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type.IsPrimitive) return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(type)) return asset(text.TrimStart('&'), type);
            return JsonConvert.DeserializeObject(text, type, UnitySerializer.Settings);
        }

        /// <summary>A component type by name: the game's, NGUI's or the engine's (loaded or referenced assemblies).</summary>
        internal static Type TypeOf(string name)
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies();
            var referenced = loaded.SelectMany(a => a.GetReferencedAssemblies()).Select(n => { try { return Assembly.Load(n); } catch { return null; } });
            return loaded.Concat(referenced).Where(a => a != null).Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name)).FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException("No component type " + name);
        }
    }
}
