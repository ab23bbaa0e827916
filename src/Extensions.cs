using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Extensions
{
    /// <summary>Direct cast: throws InvalidCastException on a wrong type.</summary>
    public static T Cast<T>(this object o)
    {
        return (T)o;
    }

    /// <summary>Keeps LINQ's sequence cast for collections, which the object form above would hide.</summary>
    public static IEnumerable<T> Cast<T>(this System.Collections.IEnumerable source)
    {
        return Enumerable.Cast<T>(source);
    }

    public static IEnumerable<Transform> Children(this Transform transform)
    {
        for (var i = 0; i < transform.childCount; i++)
            yield return transform.GetChild(i);
    }

    /// <summary>All descendants depth-first (inactive ones too), not the transform itself.</summary>
    private static IEnumerable<Transform> Descendants(this Transform transform)
    {
        return transform.Children().SelectMany(child => new[] { child }.Concat(child.Descendants()));
    }

    public static Transform FindChildRecursive(this Transform transform, string name)
    {
        return transform.Descendants().FirstOrDefault(child => child.name == name);
    }

    public static Transform FindChildStartWithRecursive(this Transform transform, string prefix)
    {
        return transform.Descendants().FirstOrDefault(child => child.name.StartsWith(prefix, StringComparison.Ordinal));
    }

    public static Transform[] FindChildsRecursive(this Transform transform, Regex regex)
    {
        return transform.Descendants().Where(child => regex.IsMatch(child.name)).ToArray();
    }

    /// <summary>The first T on the transform itself or a descendant, null if none.</summary>
    public static T FindComponentRecursive<T>(this Transform transform) where T : Component
    {
        return transform.GetComponentsInChildren<T>(true).FirstOrDefault();
    }

    public static Vector3 ZeroZ(this Vector3 vector)
    {
        return new Vector3(vector.x, vector.y, 0);
    }

    /// <summary>Index of the first item matching the predicate, -1 if none.</summary>
    public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        var index = 0;
        foreach (var item in source)
        {
            if (predicate(item))
                return index;
            index++;
        }
        return -1;
    }
}
