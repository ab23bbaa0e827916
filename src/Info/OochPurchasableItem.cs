/*
 * Serializable data for the Ooch power mode item: per-level infos plus the names of the Kerim
 * animations for its start and end; the constructor sets a fixed Id.
 */
using System;

namespace Info
{
	[Serializable]
	public class OochPurchasableItem : PowerModePurchasableItem
	{
		public OochPurchasableItemLevelInfo[] PurchasableLevelInfos;
		public string OochStartKerimAnimationName;
		public string OochEndKerimAnimationName;

		public OochPurchasableItem()
		{
			Id = 101000000;
		}
		
		public override string GetName()
		{
			return "Ooch";
		}
	}
	
	[Serializable]
	public class OochPurchasableItemLevelInfo : PowerModePurchasableLevelInfo {}
}
