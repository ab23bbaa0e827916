/*
 * Attaches asset info to an AssetBundleRequest through a static dictionary keyed by the request,
 * so the info can be read back from the request later.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AssetResultExtension
{
    static readonly Dictionary<AssetBundleRequest, AssetPrefabInfo> AssetPrefab = new Dictionary<AssetBundleRequest, AssetPrefabInfo>();

	public static void AssignAssetInfo(this AssetBundleRequest assetBundleRequest, AssetPrefabInfo assetPrefabInfo)
	{
		AssetPrefab[assetBundleRequest] = assetPrefabInfo;
	}


	public static AssetPrefabInfo GetAssetInfo(this AssetBundleRequest assetBundleRequest)
	{
		// Throws KeyNotFoundException for a request that was never given info.
		return AssetPrefab[assetBundleRequest];
	}
}
