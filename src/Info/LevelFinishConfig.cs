/*
 * Level-end settings: delays and timeouts for stars and counters, per-star-count voice clips, the
 * level-finished music prefab, and sounds for coins, score and each star.
 */
using System;

namespace Info {
	[Serializable]
	public class LevelFinishConfig {
		public float StarDelay;
		public float ItemCounterDuration;
		public float GameFinishedDelay;
		public float StarsFinishedTimeout;
		public Audio.AudioData[] OneStarFinishedKory;
		public Audio.AudioData[] TwoStarFinishedKory;
		public Audio.AudioData[] ThreeStarFinishedKory;
		public AssetPrefabInfo LevelFinishedMusic;
		public Audio.AudioData[] GameFinishedSound;
		public Audio.AudioData[] CoinPickedSound;
		public Audio.AudioData[] ScorePickedSound;
		public Audio.AudioData[] Star1SoundPack;
		public Audio.AudioData[] Star2SoundPack;
		public Audio.AudioData[] Star3SoundPack;
	}
}
