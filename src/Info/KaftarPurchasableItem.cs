/*
 * Serializable data for the Kaftar power mode item: per-level infos and two audio sets,
 * SmallKaftarRidan and BigKaftarRidan; the constructor sets a fixed Id.
 */
using System;

namespace Info {
	[Serializable]
	public class KaftarPurchasableItem : PowerModePurchasableItem {
		public KaftarPurchasableItemLevelInfo[] PurchasableLevelInfos;
		public Audio.AudioData[] SmallKaftarRidan;
		public Audio.AudioData[] BigKaftarRidan;

		public KaftarPurchasableItem() {
			Id = 103000000;
		}

		public override string GetName() {
			return "Kaftar";
		}
	}

	[Serializable]
	public class KaftarPurchasableItemLevelInfo : PowerModePurchasableLevelInfo { }
}
