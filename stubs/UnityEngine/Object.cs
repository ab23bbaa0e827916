// Stand-in for Unity's UnityEngine.Object, Component, Behaviour, MonoBehaviour, ScriptableObject, TextAsset and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name;
        public string name
        {
            get => this is Component c && c.gameObject is GameObject g && !ReferenceEquals(g, this) ? g.name : _name;
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else _name = value; }
        }
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>As in Unity, the object goes at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (!Dead(obj)) EngineLoop.pending.Add(obj); }
        public static void DestroyObject(Object obj) => Destroy(obj);
        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go) go.transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static Object Instantiate(Object original)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            // Any other object, such as a ScriptableObject, is copied field by field here, so its
            // arrays, lists and other reference fields stay shared with the original, while
            // Unity's Instantiate gives the copy its own serialized data.
            if (go == null) { var o = (Object)original.MemberwiseClone(); o._name = original._name + "(Clone)"; return o; }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(go, map);
            root.name = go.name + "(Clone)";
            foreach (var c in map.Values.OfType<Component>()) if (!(c is Transform)) { Fresh(c); Remap(c, map); }
            foreach (var g in map.Values.OfType<GameObject>()) EngineLoop.Register(g);
            EngineLoop.behaviours.AddRange(map.Values.OfType<MonoBehaviour>());
            root.transform.parentT = null;
            if (root.activeInHierarchy) EngineLoop.Activate(root);
            return (Object)map[original];
        }
        static GameObject CloneTree(GameObject g, Dictionary<object, object> map)
        {
            var n = (GameObject)g.MemberwiseClone();
            map[g] = n; n.keep = n.isAsset = false; n.comps = new List<Component>();
            foreach (var c in g.comps)
            {
                var k = (Component)c.MemberwiseClone(); k.go = n; n.comps.Add(k); map[c] = k;
                if (k is MonoBehaviour mb) mb.awoken = mb.started = mb.enableSent = false;
            }
            n.transform = (Transform)map[g.transform];
            n.transform.children = new List<Transform>();
            foreach (var ch in g.transform.children) { var cc = CloneTree(ch.gameObject, map); cc.transform.parentT = n.transform; n.transform.children.Add(cc.transform); }
            return n;
        }
        /// <summary>Fields Unity does not serialize (private, not [SerializeField]) that hold objects start as in a new instance, not shared with the original.</summary>
        static void Fresh(Component c)
        {
            // Only non-serialized reference fields other than strings and engine objects are reset
            // from a new instance here. Non-serialized value-type and string fields keep the
            // original's values from the member-wise copy, whereas Unity's Instantiate copies
            // serialized fields only.
            object fresh = null;
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)))
                        && !f.FieldType.IsValueType && f.FieldType != typeof(string) && !typeof(Object).IsAssignableFrom(f.FieldType))
                        f.SetValue(c, f.GetValue(fresh ??= Activator.CreateInstance(c.GetType(), true)));
        }
        static void Remap(Component c, Dictionary<object, object> map)
        {
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A serialized field holding a [Serializable] class is neither remapped nor
                    // copied here, so the clone shares that instance with the original, and arrays
                    // and lists are copied one level deep only, while Unity gives the clone its
                    // own copies.
                    var v = f.GetValue(c);
                    if (v is Object && map.TryGetValue(v, out var n)) f.SetValue(c, n);
                    else if (v is Array || v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) // serialized arrays and lists are the copy's own
                    {
                        var b = v is Array ? (IList)((Array)v).Clone() : (IList)Activator.CreateInstance(v.GetType(), v);
                        for (int i = 0; i < b.Count; i++) if (b[i] is object e && map.TryGetValue(e, out var m)) b[i] = m;
                        f.SetValue(c, b);
                    }
                }
        }

        public static T FindObjectOfType<T>() => FindObjectsOfType(typeof(T)).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() => FindObjectsOfType(typeof(T)).OfType<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => EngineLoop.objects.Where(g => !g.destroyed && g.activeInHierarchy)
            .SelectMany(g => type.IsInstanceOfType(g) ? new Object[] { g } : g.comps.Where(type.IsInstanceOfType).ToArray()).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && go != null) { if (value) EngineLoop.Enable(mb); else EngineLoop.Disable(mb); }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableSent;
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (go == null || !go.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!"); return null; }
            return EngineLoop.StartRoutine(this, routine);
        }
    }

    public class ScriptableObject : Object { }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');
        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { }
}
