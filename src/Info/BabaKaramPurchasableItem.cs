/*
 * Serializable data for the BabaKaram power mode item. It holds per-level infos with sequence
 * arrays, IpodTurnOnAnimation, the animation names and music, and spawn points that pair one Kerim
 * move point with several AI move points; the constructor sets its Id.
 */
using System;

namespace Info
{
	[Serializable]
	public class BabaKaramPurchasableItem : PowerModePurchasableItem
	{
		public BabaKaramPurchasableItemLevelInfo[] PurchasableLevelInfos;
		public string IpodTurnOnAnimation;
		public BabaKaramSpawnPoint[] BabaKaramSpawnPoints;
		public string[] Animations;
		public Audio.AudioData[] BabakaramMusic;
		
		public BabaKaramPurchasableItem()
		{
			Id = 100000000;
		}
		
		public override string GetName()
		{
			return "BabaKaram";
		}
	}
	[Serializable]
	public class BabaKaramPurchasableItemLevelInfo : PowerModePurchasableLevelInfo 
	{
		public int[] Sequences;
	}
	
	[Serializable]
	public class BabaKaramSpawnPoint {
		public Point KerimMovePoint;
		public Point[] AiMovePoints;
	}
}
