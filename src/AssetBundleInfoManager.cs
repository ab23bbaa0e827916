/*
 * Serializable records pairing bundle names with integer versions, plus an array holding them.
 */
using System;

[Serializable]
public class AssetBundleInfo {
    public string Name    { get; set; }
    public int    Version { get; set; }
}

[Serializable]
public class AssetBundleInfoManager {
    public AssetBundleInfo[] AssetBundleInfos { get; set; }
}
