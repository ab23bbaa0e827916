/*
 * Long machetes weapon item with base Id 7000000, so level n gets id 7000000 + n; the purchase CSV
 * names it LongCutlass, as GetName returns.
 */
using System;

namespace Info {
	[Serializable]
	public class LongMachetesPurchasableItem : MachetesPurchasableItem {
		public LongMachetesPurchasableLevelInfo[] PurchasableLevelInfos;

		public LongMachetesPurchasableItem() {
			Id = 7000000;
		}

		public override string GetName() {
			return "LongCutlass";
		}
	}

	[Serializable]
	public class LongMachetesPurchasableLevelInfo : MachetesPurchasableLevelInfo { }
}
