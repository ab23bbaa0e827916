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
            GameplayLevel.Add(parent.gameObject, typeof(UILabel).Assembly.GetType(type) ?? typeof(BaseHUD).Assembly.GetType(type) ?? typeof(Camera).Assembly.GetType("UnityEngine." + type));
        return parent.gameObject;
    }

}
