/*
 * Cleaver weapon item with base Id 2000000; ThugInfo numbers its levels from that base, so level 1
 * gets id 2000001.
 */
using System;

namespace Info {
	[Serializable]
	public class CleaverPurchasableItem : WeaponPurchasableItem {
		public CleaverPurchasableLevelInfo[] PurchasableLevelInfos;

		public CleaverPurchasableItem() {
			Id = 2000000;
		}

		public override string GetName() {
			return "Cleaver";
		}
	}

	[Serializable]
	public class CleaverPurchasableLevelInfo : WeaponPurchasableLevelInfo { }
}
