/*
 * Holds the purchasable and free skinner boxes with their sounds, and resolves a box by id. Each
 * BoxItemInfo is either a coin amount or a purchasable item or set, possibly rented. It builds its
 * display name and image from its own fields, falling back to what ThugInfo knows about
 * PurchaseItemId.
 */
using System;
using System.Linq;

namespace Info {
	[Serializable]
	public class SkinnerBoxInfo {
		public PurchasableBoxInfo Purchasable;
		public FreeBoxInfo Free;
		public Audio.AudioData[] FreeSkinnerExists;
		public Audio.AudioData[] SkinnerCounter1;
		public Audio.AudioData[] SkinnerCounter2;
		public Audio.AudioData[] SkinnerCounter3;
		public Audio.AudioData[] SkinnerOnReward;

		/// <summary>
		/// Checks every public field whose type is BoxInfo or a subclass, currently Purchasable and
		/// Free, and returns the first whose Id matches, or null if none matches. A field left null
		/// makes this throw.
		/// </summary>
		public BoxInfo GetBoxInfo(int boxId) {
			foreach (var field in GetType().GetFields().Where(info => typeof(BoxInfo).IsAssignableFrom(info.FieldType))) {
				var boxInfo = (BoxInfo) field.GetValue(this);
				if (boxInfo.Id == boxId) {
					return boxInfo;
				}
			}
			return null;
		}
	}

	[Serializable]
	public class BoxInfo {
		public BoxItemInfo[] Items;
		public int Id;
	}

	[Serializable]
	public class PurchasableBoxInfo : BoxInfo {}

	[Serializable]
	public class FreeBoxInfo : BoxInfo {
		public float UseDelay;
	}

	[Serializable]
	public class BoxItemInfo {
		public BoxItemType BoxItemType;
		public bool IsSet;
		public long PurchaseItemId;
		public bool Rent;
		public float RentDuration;
		public int CoinCount;
		public int Chance;
		public AssetPrefabInfo Image;

		/// <summary>
		/// Coin entries show the formatted CoinCount. Other entries take the set name or the item's
		/// level DisplayName, and a missing id throws.
		/// </summary>
		public string GetName() {
		    String name;
		    if (BoxItemType == BoxItemType.Coin) {
		        name = string.Format("{0} سکه", CoinCount).Persian();
		    }
		    else {
		        var itemName = IsSet ? InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos.First(info => info.Id == PurchaseItemId).Name : InfoResolver.ThugInfo.GetPurchaseItemInfoName(PurchaseItemId);
		        if (Rent) {
		            // Hours are RentDuration / 3600 truncated toward zero, so 5400 gives 1 and
		            // 7200 gives 2.
		            name = itemName + "\n" + (" ساعت ").Persian() + (int) (RentDuration/3600) + (" واسه ").Persian();
		        }
		        else {
		            name = itemName;
		        }
		    }
            return name;
		}

		/// <summary>
		/// Coin entries never fall back: it returns their own Image or null. Other entries prefer
		/// their own Image, then the set or item image, and return null if that is empty too.
		/// </summary>
		public AssetPrefabInfo GetImage() {
			if (BoxItemType == BoxItemType.Coin) {
				if (!Image.IsEmpty()) {
					return Image;
				}
				return null;
			}
			if (!Image.IsEmpty()) {
				return Image;
			}
			var assetPrefabInfo = IsSet ? InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos.First(info => info.Id == PurchaseItemId).ImageBundle : InfoResolver.ThugInfo.GetPurchaseItemInfoImage(PurchaseItemId);
			if (!assetPrefabInfo.IsEmpty()) {
				return assetPrefabInfo;
			}
			return null;
		}
	}
}
