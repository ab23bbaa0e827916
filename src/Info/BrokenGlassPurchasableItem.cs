/*
 * BrokenGlass weapon item whose constructor sets base Id 1000000; ThugInfo numbers its levels from
 * that base, so level 2 gets id 1000002.
 */
using System;

namespace Info {
	[Serializable]
	public class BrokenGlassPurchasableItem : WeaponPurchasableItem {
		public BrokenGlassPurchasableLevelInfo[] PurchasableLevelInfos;

		public BrokenGlassPurchasableItem() {
			Id = 1000000;
		}

		public override string GetName() {
			return "BrokenGlass";
		}
	}

	[Serializable]
	public class BrokenGlassPurchasableLevelInfo : WeaponPurchasableLevelInfo { }
}
