using System;
using System.Linq;
using UnityEngine;

/// <summary>The host's part of a scene: its objects, made by name as the scene would hold them.</summary>
public static class SceneObjects
{
    public static void Make(params string[] specs)
    {
        foreach (var spec in specs) Make(spec);
    }

    /// <summary>"Parent/Child:Component,..." makes the path (reusing existing parents) with the components.</summary>
    public static GameObject Make(string spec)
    {
        var parts = spec.Split(':');
        Transform parent = null;
        foreach (var name in parts[0].Split('/'))
        {
            var found = parent == null ? GameObject.Find("/" + name)?.transform : parent.Find(name);
            if (found == null) { found = new GameObject(name).transform; found.parent = parent; }
            parent = found;
        }
        foreach (var type in parts[1].Split(',').Where(t => t != ""))
            Add(parent.gameObject, typeof(UILabel).Assembly.GetType(type) ?? typeof(BaseHUD).Assembly.GetType(type) ?? typeof(Camera).Assembly.GetType("UnityEngine." + type));
        return parent.gameObject;
    }

    /// <summary>As an inspector-made component: no null strings, arrays or [Serializable] class fields.</summary>
    static void Add(GameObject gameObject, Type type)
    {
        var component = gameObject.AddComponent(type);
        foreach (var f in type.GetFields().Where(f => f.GetValue(component) == null))
            f.SetValue(component, f.FieldType == typeof(string) ? ""
                : f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0)
                : f.FieldType.IsSerializable && f.FieldType.GetInterface("IEnumerable") == null
                    ? typeof(JsonUtility).GetMethod("FromJson").MakeGenericMethod(f.FieldType).Invoke(null, new object[] { "{}" }) : null);
    }
}
