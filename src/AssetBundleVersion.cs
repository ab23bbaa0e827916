/*
 * Describes one local bundle by path and version. It loads the bundle's bytes from a Resources
 * TextAsset at "LocalBundle/<platform>/<path>", either synchronously through the AssetBundle
 * property, which caches it, or as an async request the caller finishes with
 * ResolveAssetBundleFromTextAsset.
 */
using System;
using UnityEngine;

public class AssetBundleVersion {
    private AssetBundle _assetBundle;
    public  int          Version    { get; set; }
    public  bool         IsLocal    { get; set; }
    public  string       BundlePath { get; set; }
    public  string       UnityVersion   { get; set; }

    /// <summary>
    /// Null until the AssetBundle getter has run; this method never loads anything.
    /// </summary>
    public AssetBundle GetAssetBundleSafe() {
        return _assetBundle;
    }

    /// <summary>
    /// Neither the request nor the bundle the caller makes from it is stored on this object.
    /// </summary>
    public ResourceRequest ResloveTextAsset() {
        string bundlePlatform = Application.platform.ToString();
        if ( bundlePlatform == "WindowsEditor" || bundlePlatform == "WindowsPlayer" ) {
            bundlePlatform = "Windows";
        }

        var path = string.Format( "LocalBundle/{0}/{1}", bundlePlatform, BundlePath );
        return Resources.LoadAsync<TextAsset>( path );
    }

    /// <summary>
    /// The first access loads and caches the bundle; a missing resource makes the asset null, and
    /// reading its bytes then throws.
    /// </summary>
    public AssetBundle AssetBundle {
        get {
            if ( _assetBundle != null ) {
                return _assetBundle;
            }

            string bundlePlatform = Application.platform.ToString();
            if ( bundlePlatform == "WindowsEditor" || bundlePlatform == "WindowsPlayer" ) {
                bundlePlatform = "Windows";
            }

            string path = string.Format( "LocalBundle/{0}/{1}", bundlePlatform, BundlePath );
            TextAsset assetBundleTextAsset = Resources.Load< TextAsset >( path );
            _assetBundle = ResolveAssetBundleFromTextAsset( assetBundleTextAsset );
            return _assetBundle;
        }
        private set { _assetBundle = value; }
    }

    public static AssetBundle ResolveAssetBundleFromTextAsset( TextAsset asset ) {
        return AssetBundle.LoadFromMemory( asset.bytes );
    }
}
