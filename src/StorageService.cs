/*
 * Stored records are loaded from their JSON file on the first resolve and then served from memory.
 * UpdateData writes at once. The latent methods put the live object in memory and queue a
 * snapshot, and the next Update writes that snapshot to the file. A record's key is the type's
 * full name, with the token's hash code added for token data. The key also names the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Records by type (or type plus token) kept in memory and written as JSON files under
/// persistentDataPath; latent writes are flushed in the next Update.
/// </summary>
public class StorageService : MonoBehaviour, IStorageService
{
    /// <summary>
    /// With Auto, Json.NET writes type names where the runtime type differs from the declared one,
    /// so derived objects load back as their own type.
    /// </summary>
    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
    private readonly Dictionary<string, object> _memory = new Dictionary<string, object>();
    private readonly Dictionary<string, object> _latent = new Dictionary<string, object>();

    private static string Key(Type type, object token = null)
    {
        // For example, token 42 gives "<full type name>_42". Tokens with equal hash codes share a
        // key.
        return token == null ? type.FullName : type.FullName + "_" + token.GetHashCode();
    }

    private static string FilePath(string key)
    {
        return Path.Combine(Application.persistentDataPath, key + ".json");
    }

    private object Resolve(Type type, object token)
    {
        var key = Key(type, token);
        object data;
        // On a memory miss with an existing file, the file is read once and cached. With neither,
        // data stays null.
        if (!_memory.TryGetValue(key, out data) && File.Exists(FilePath(key)))
            _memory[key] = data = JsonConvert.DeserializeObject(File.ReadAllText(FilePath(key)), type, Settings);
        return data;
    }

    private void Write(string key, object data)
    {
        File.WriteAllText(FilePath(key), JsonConvert.SerializeObject(data, Settings));
    }

    public T ResolveData<T>()
    {
        return (T)Resolve(typeof(T), null);
    }

    public object ResolveData(Type type)
    {
        return Resolve(type, null);
    }

    public bool ContainsData<T>()
    {
        return ContainsData(typeof(T));
    }

    public bool ContainsData(Type type)
    {
        // Only the untokened key is checked, in memory or on disk.
        return _memory.ContainsKey(Key(type)) || File.Exists(FilePath(Key(type)));
    }

    public void UpdateData(object data)
    {
        if (data == null)
            return;
        var key = Key(data.GetType());
        _memory[key] = data;
        // This drops any queued snapshot so the next Update does not overwrite the file just
        // written.
        _latent.Remove(key);
        Write(key, data);
    }

    public void UpdateOnMemory<T>(T data)
    {
        // The key comes from the static type T, unlike UpdateData, which uses the runtime type.
        // Nothing is written to disk.
        _memory[Key(typeof(T))] = data;
    }

    public void SaveOnMemoryDataLatent(Type type)
    {
        object data;
        if (_memory.TryGetValue(Key(type), out data))
            _latent[Key(type)] = data;
    }

    public void UpdateDataLatent<T>(T data, T snapshot)
    {
        _memory[Key(typeof(T))] = data;
        _latent[Key(typeof(T))] = snapshot;
    }

    public T ResolveTokenData<T>(object token)
    {
        return (T)Resolve(typeof(T), token);
    }

    public void UpdateTokenDataLatent<T>(T data, T snapshot, object token)
    {
        _memory[Key(typeof(T), token)] = data;
        _latent[Key(typeof(T), token)] = snapshot;
    }

    /// <summary>
    /// Every queued write is flushed, then the queue is emptied.
    /// </summary>
    private void Update()
    {
        foreach (var pair in _latent)
            Write(pair.Key, pair.Value);
        _latent.Clear();
    }
}
