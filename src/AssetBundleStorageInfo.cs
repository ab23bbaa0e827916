/*
 * Serializable record pairing an asset bundle name with a Unity version string.
 */
using System;

[Serializable]
public class AssetBundleStorageInfo
{
	public string AssetBundleName { get; set; }

	public string UnityVersion { get; set; }
}
