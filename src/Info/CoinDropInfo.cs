/*
 * Coin drop settings: coins placed in scenes, coins dropped by enemies whose character codes are
 * listed, a separate coin item for other enemies, and timings for lifetime and destroy flicker.
 */
using System;

namespace Info {
	[Serializable]
	public class CoinDropInfo {
		public CoinItem[] SceneCoinItems;
		public CoinItem NotIncludedEnemyCoinItem;
		public EnemyCoinDrop[] EnemyCoinDrops;
		public float DestroyFlickerDuration;
		public float DestroyFlickerSpeed;
		public float LifeTime;
	}

	[Serializable]
	public class EnemyCoinDrop {
		public string[] CharacterCodes;
		public CoinItem CoinItem;
	}

	[Serializable]
	public class CoinItem {
		public int ChanceOfSpawn;
		public AssetPrefabInfo Item;
	}
}
