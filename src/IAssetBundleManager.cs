/*
 * Resolves assets by prefab info, by address, or by bundle and name, either synchronously or
 * through a promise.
 */
using System;
using Object = UnityEngine.Object;

public interface IAssetBundleManager
{
    UnityEngine.Texture ResolveObject(AssetPrefabInfo assetPrefabInfo);
    T ResolveObject<T>(AssetPrefabInfo assetPrefabInfo) where T : Object;
    T ResolveObject<T>(string address) where T : Object;
    T ResolveObject<T>(string assetBundleName, string assetNameOrAddress) where T : Object;
    Task.ComplitionPromise<T> ResolveObjectAsync<T>(AssetPrefabInfo assetPrefabInfo) where T : Object;
    /// <summary>
    /// Progress is reported through the callback as a float.
    /// </summary>
    Task.Promise LoadAllAssets(Action<float> progress);
}
