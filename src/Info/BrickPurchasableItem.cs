/*
 * Serializable data for the Brick power mode item: per-level infos plus the names of the Kerim
 * animations for its start and end; the constructor sets a fixed Id.
 */
using System;

namespace Info
{
	[Serializable]
	public class BrickPurchasableItem : PowerModePurchasableItem
	{
		public BrickPurchasableItemLevelInfo[] PurchasableLevelInfos;
		public string BrickStartKerimAnimationName;
		public string BrickEndKerimAnimationName;

		public BrickPurchasableItem()
		{
			Id = 102000000;
		}
		
		public override string GetName()
		{
			return "Brick";
		}
	}
	
	[Serializable]
	public class BrickPurchasableItemLevelInfo : PowerModePurchasableLevelInfo {}
}
