/*
 * Abstract weapon base for the short and long machetes items, plus their level-info base.
 */
using System;

namespace Info {
	[Serializable]
	public abstract class MachetesPurchasableItem : WeaponPurchasableItem { }

	[Serializable]
	public class MachetesPurchasableLevelInfo : WeaponPurchasableLevelInfo { }
}
