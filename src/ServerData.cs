/*
 * Data shapes for store responses parsed with Json.NET: packages, items, sets and the user's owned
 * item ids. Also defines purchase-view classes that pair server records with ownership flags. A
 * package's info arrives as a JSON string holding a nested object, which PackageInfoConverter
 * parses into CoinPackageInfo. StoreAssetBundleInfo converts implicitly to AssetPrefabInfo and
 * reports emptiness through IsEmpty.
 */
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Converters;

[Serializable]
public class PackageData
{
    public PackageInfo[] packages;
}

[Serializable]
public class PackageInfo
{
    public string id;
    public string name;
    public int price;
    public int value;
    public StoreAssetBundleInfo icon;
    public StoreAssetBundleInfo background;

    [JsonConverter(typeof(PackageInfoConverter))]
    public CoinPackageInfo info;
}

[Serializable]
public class ItemData
{
    public ItemInfo[] items;
}

[Serializable]
public class SetData
{
    public SetInfo[] sets;
}

[Serializable]
public class UserItemInfo
{
    public int itemId;
    public int setId;
}

[Serializable]
public class ItemIdData
{
    public UserItemInfo[] items;
}

[Serializable]
public class ItemInfo
{
    public CategoryInfo category;
    public int cost;
    public long id;
    public StoreAssetBundleInfo imageBundle;
    public string name;
    public long set;
}

[Serializable]
public class SetInfo
{
    public int category;
    public int cost;
    public int id;
    public StoreAssetBundleInfo imageBundle;
    public string name;
}

[Serializable]
public class StoreAssetBundleInfo
{
    public string bundleName;
    public string itemName;

    /// <summary>
    /// The implicit conversion lets a StoreAssetBundleInfo be passed wherever an AssetPrefabInfo is
    /// expected, as in ResolveObject&lt;Texture&gt;(pckInfo.icon).
    /// </summary>
    public static implicit operator AssetPrefabInfo(StoreAssetBundleInfo d)
    {
        return new AssetPrefabInfo
        {
            AssetName = d.itemName,
            BundleName = d.bundleName
        };
    }
}

public static class StoreAssetBundleInfoExtentions
{
    public static bool IsEmpty(this StoreAssetBundleInfo assetBundleInfo)
    {
        // Empty when the object is null or when either name is null or empty. For example, a
        // bundle name with an empty item name counts as empty.
        return assetBundleInfo == null || !(!string.IsNullOrEmpty(assetBundleInfo.itemName) && !string.IsNullOrEmpty(assetBundleInfo.bundleName));
    }
}


public class PurchaseItemInfo
{
    public CategoryInfo Category { get; set; }

    public long Cost { get; set; }

    public long Id { get; set; }

    public StoreAssetBundleInfo ImageBundle { get; set; }

    public string Name { get; set; }

    public bool OwendByUser { get; set; }

    public PurchaseSetInfo PurchaseSetInfo { get; set; }
    public ItemInfo CorrespondingItemInfo { get; set; }
}

public class PurchaseSetInfo
{
    public int Category { get; set; }

    public int Cost { get; set; }

    public long Id { get; set; }

    public StoreAssetBundleInfo ImageBundle { get; set; }

    public string Name { get; set; }

    public bool OwendByUser { get; set; }

    public SetInfo CorespondingSetInfo { get; set; }
}

public class ServerPurchaseItemCollection
{
    public System.Collections.Generic.Dictionary<long, PurchaseItemInfo> PurchaseItemInfos { get; set; }

    public System.Collections.Generic.Dictionary<long, PurchaseSetInfo> PurchaseSetInfos { get; set; }

}

public class PackageInfoConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Writes the object as a JSON string value, the nested-string form that ReadJson parses.
        writer.WriteValue(JsonConvert.SerializeObject(value));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // A JSON null yields a default CoinPackageInfo rather than null.
        var v = reader.Value;
        if (v == null)
        {
            return new CoinPackageInfo();
        }
        return JsonConvert.DeserializeObject<CoinPackageInfo>((string)v);
    }

    public override bool CanConvert(Type objectType)
    {
        throw new NotImplementedException();
    }
}

[Serializable]
public class CoinPackageInfo
{
    /// <summary>
    /// PackageType is read and written by enum name rather than by number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public PackageType PackageType { get; set; }

    public int Discount { get; set; }

    public string BasePackage { get; set; }

    public int SkinnerBoxId { get; set; }

    public int SkinnerBoxCount { get; set; }

}
