// Stand-in for Unity's GameObject: named node of the scene holding components.
using System;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal bool active = true, keep, isAsset;
        public Transform transform { get; internal set; }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { go = this };
            comps.Add(transform);
            EngineLoop.Register(this);
        }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !isAsset && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            EngineLoop.Toggle(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException($"AddComponent: '{type}' is not a component type");
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this; comps.Add(c);
            if (c is MonoBehaviour mb) { EngineLoop.behaviours.Add(mb); if (activeInHierarchy) EngineLoop.Wake(mb); }
            return c;
        }
        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            void Walk(GameObject g) { if (!includeInactive && !g.activeInHierarchy) return; r.AddRange(g.comps.OfType<T>()); foreach (var ch in g.transform.children) Walk(ch.gameObject); }
            Walk(this);
            return r.ToArray();
        }

        public static GameObject Find(string name)
        {
            var parts = name.Split('/'); bool rooted = name.StartsWith("/");
            if (rooted) parts = parts.Skip(1).ToArray();
            foreach (var g in EngineLoop.objects)
            {
                if (g.destroyed || !g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                var t = g.transform; int i = parts.Length - 2;
                while (i >= 0 && t.parentT != null && t.parentT.name == parts[i]) { t = t.parentT; i--; }
                if (i < 0 && (!rooted || t.parentT == null)) return g;
            }
            return null;
        }
    }
}
