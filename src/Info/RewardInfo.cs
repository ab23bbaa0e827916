/*
 * Reward configuration: timed discount offers, the reward items, id and star arrays, and a delay.
 * Each RewardItemInfo can supply its own image or borrow one from the purchasable item it points
 * at, through ThugInfo.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Info {
	[Serializable]
	public class RewardInfo {
		public RewardOfferInfo[] RewardOfferInfos;
		public RewardItemInfo[] RewardItemInfos;
		public int[] UserRankIds;
		public long[] LevelIds;
		public int[] StarsCollected;
		public float RewardDelay;
	}

	[Serializable]
	public class RewardOfferInfo {
		public int Discount;
		public AssetPrefabInfo Image;
		public float ActiveDuration;
	}

	[Serializable]
	public class RewardItemInfo {
		public RewardItemType RewardItemType;
		public bool IsSet;
		public long PurchaseItemId;
		public long RewardId;
		public int CoinCount;
		
		public float RentDuration;
		public AssetPrefabInfo Image;

		/// <summary>
		/// An Image that is not empty wins. Otherwise, for purchasable rewards, it takes the image
		/// of the set or item that PurchaseItemId names, and a missing id throws. Every other
		/// reward type gets null.
		/// </summary>
		public AssetPrefabInfo ResolveImage() {
            if (!Image.IsEmpty()) {
                return Image;
            }
            if (RewardItemType == RewardItemType.PurchasableItem) {
                if (IsSet) {
                    return InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos.First(info => info.Id == PurchaseItemId).ImageBundle;
                }
                return InfoResolver.ThugInfo.GetPurchaseItemInfoImage(PurchaseItemId);
            }
            return null;
        }
	}
}
