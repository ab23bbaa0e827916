/*
 * DastmalYazdi weapon item with base Id 3000000; the purchase CSV lists it under the name
 * DasmalYazdi, spelled as GetName returns it.
 */
using System;

namespace Info {
	[Serializable]
	public class DastmalYazdiPurchasableItem : WeaponPurchasableItem {
		public DasmalYazdiPurchasableLevelInfo[] PurchasableLevelInfos;

		public DastmalYazdiPurchasableItem() {
			Id = 3000000;
		}

		public override string GetName() {
			return "DasmalYazdi";
		}
	}

	[Serializable]
	public class DasmalYazdiPurchasableLevelInfo : WeaponPurchasableLevelInfo { }
}
