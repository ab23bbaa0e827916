/*
 * A key naming an asset by asset name and bundle name, with value equality over both fields, used
 * as the dictionary key of the loaded-asset cache.
 */
using System;

[Serializable]
public class AssetPrefabInfo {
    /// <summary>
    /// The fields are public and mutable; changing one on an instance already used as a dictionary
    /// key stops lookups from finding it.
    /// </summary>
    public string AssetName;

    public string BundleName;

    protected bool Equals( AssetPrefabInfo other ) {
        return string.Equals( AssetName, other.AssetName ) && string.Equals( BundleName, other.BundleName );
    }

    public override int GetHashCode() {
        // A null field hashes as 0. Both fields feed the hash, matching Equals.
        return ( AssetName != null ? AssetName.GetHashCode() : 0 )*397 ^ ( BundleName != null ? BundleName.GetHashCode() : 0 );
    }

    public override bool Equals( object obj ) {
        if ( ReferenceEquals( null, obj ) ) {
            return false;
        }
        if ( ReferenceEquals( this, obj ) ) {
            return true;
        }
        // Demands the exact same runtime type, so a subclass instance never equals a base
        // instance.
        if ( obj.GetType() != GetType() ) {
            return false;
        }
        return Equals( ( AssetPrefabInfo ) obj );
    }
}

public static class AssetPrefabInfoExtentions {
    public static bool IsEmpty( this AssetPrefabInfo assetPrefabInfo ) {
        // True for null, or when both names are empty; && binds tighter than ||.
        return assetPrefabInfo == null || string.IsNullOrEmpty(assetPrefabInfo.AssetName) && string.IsNullOrEmpty(assetPrefabInfo.BundleName);
    }
}
