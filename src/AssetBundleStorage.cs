/*
 * A serializable record of stored bundle info keyed by bundle name; the constructor makes sure the
 * dictionary starts out empty rather than null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AssetBundleStorage {
    public AssetBundleStorage() {
        AssetBundleStorageInfos = new Dictionary< string, AssetBundleStorageInfo >();
    }

    public Dictionary< string, AssetBundleStorageInfo > AssetBundleStorageInfos { get; set; }
}
