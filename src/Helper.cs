/*
 * Extension helpers that add a key/value pair to a WWWForm according to the value's runtime type,
 * search a GameObject hierarchy by name, and produce a type's default value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Helper
{
    /// <summary>
    /// Values that are not string, long, int or an array add no field, and a null value adds
    /// nothing.
    /// </summary>
    public static void AddField(this WWWForm form, KeyValuePair<string, object> pair)
    {
        if (pair.Value is string)
        {
            form.AddField(pair.Key, (string)pair.Value);
            return;
        }
        if (pair.Value is long)
        {
            // Sent as its text, so values outside the int range keep their digits.
            form.AddField(pair.Key, ((long)pair.Value).ToString());
            return;
        }
        if (pair.Value is int)
        {
            form.AddField(pair.Key, (int)pair.Value);
            return;
        }
        // Every element is added under the same key, and each element is unboxed as int, so the
        // array must hold ints.
        if (pair.Value != null && pair.Value.GetType().IsArray)
        {
            foreach (int item in (Array)pair.Value)
                form.AddField(pair.Key, item);
            return;
        }
    }
    
    /// <summary>
    /// Depth-first pre-order search: the object itself is checked first, then each child subtree in
    /// index order, and the first match is returned.
    /// </summary>
    public static GameObject FindGameObject(this GameObject gameObject, string name)
    {
        if (gameObject.name == name)
            return gameObject;

        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            GameObject go = FindGameObject(gameObject.transform.GetChild(i).gameObject, name);
            if (go != null)
                return go;
        }
        return null;
    }

    /// <summary>
    /// For void and reference types this returns null; value types get their zero-initialized
    /// instance.
    /// </summary>
    public static object GetDefault(this Type type)
    {
        if (type == typeof(void))
            return null;

        if (type.IsValueType)
        {
            return Activator.CreateInstance(type);
        }

        return null;
    }

}
