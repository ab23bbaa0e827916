// Stand-in for NGUI (widget kit): NGUITools helpers.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    // Instantiates the prefab under the parent with a reset local transform.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            var t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }
        return go;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (var t = go.transform; t != null; t = t.parent)
        {
            var c = t.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }

    // Lays the children out left to right in cells of the given width.
    internal static void Row(List<Transform> list, float cellWidth)
    {
        for (int i = 0; i < list.Count; i++) list[i].localPosition = new Vector3(i * cellWidth, 0f, 0f);
    }

    internal static List<Transform> Children(Transform parent, bool activeOnly)
    {
        var list = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            var c = parent.GetChild(i);
            if (!activeOnly || c.gameObject.activeSelf) list.Add(c);
        }
        return list;
    }
}
