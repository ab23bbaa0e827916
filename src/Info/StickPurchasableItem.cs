/*
 * Stick weapon item with base Id 5000000; ThugInfo gives level n the id 5000000 + n.
 */
using System;

namespace Info {
	[Serializable]
	public class StickPurchasableItem : WeaponPurchasableItem {
		public StickPurchasableLevelInfo[] PurchasableLevelInfos;

		public StickPurchasableItem() {
			Id = 5000000;
		}

		public override string GetName() {
			return "Stick";
		}
	}

	[Serializable]
	public class StickPurchasableLevelInfo : WeaponPurchasableLevelInfo { }
}
