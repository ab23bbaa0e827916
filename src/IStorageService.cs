using System;

/// <summary>
/// Persistent store keyed by data type (or type plus token); the latent calls defer the disk write.
/// </summary>
public interface IStorageService
{
    T ResolveData<T>();
    object ResolveData(Type type);
    bool ContainsData<T>();
    bool ContainsData(Type type);
    void UpdateData(object data);
    void UpdateOnMemory<T>(T data);
    void SaveOnMemoryDataLatent(Type type);
    void UpdateDataLatent<T>(T data, T snapshot);
    T ResolveTokenData<T>(object token);
    void UpdateTokenDataLatent<T>(T data, T snapshot, object token);
}
