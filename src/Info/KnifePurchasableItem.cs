/*
 * Knife weapon item with base Id 4000000; ThugInfo gives level n the id 4000000 + n.
 */
using System;

namespace Info {
	[Serializable]
	public class KnifePurchasableItem : WeaponPurchasableItem {
		public KnifePurchasableItemLevelInfo[] PurchasableLevelInfos;

		public KnifePurchasableItem() {
			Id = 4000000;
		}

		public override string GetName() {
			return "Knife";
		}
	}

	[Serializable]
	public class KnifePurchasableItemLevelInfo : WeaponPurchasableLevelInfo { }
}
