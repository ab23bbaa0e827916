/*
 * Short machetes weapon item with base Id 6000000, so level n gets id 6000000 + n; the purchase
 * CSV names it ShortCutlass.
 */
using System;

namespace Info {
	[Serializable]
	public class ShortMachetesPurchasableItem : MachetesPurchasableItem {
		public ShortMachetesPurchasableLevelInfo[] PurchasableLevelInfos;

		public ShortMachetesPurchasableItem() {
			Id = 6000000;
		}

		public override string GetName() {
			return "ShortCutlass";
		}
	}

	[Serializable]
	public class ShortMachetesPurchasableLevelInfo : MachetesPurchasableLevelInfo { }
}
