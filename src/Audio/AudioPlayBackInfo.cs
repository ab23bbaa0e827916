/*
 * Base request for playing a sound on an actor; each subclass fixes the category that selects its
 * volume.
 */
namespace Audio
{
	public abstract class AudioPlayBackInfo
	{
		public abstract AudioCategory Category { get; }

		public bool Loop { get; set; }

		public Actor Actor { get; set; }

		public AudioData AudioData { get; set; }

		public int AudioPriority { get; set; }
	}
    /// <summary>
    /// ChanceOfFake is the percentage of plays skipped and Delay is in seconds.
    /// </summary>
    [System.Serializable]
    public class AudioData
    {
        public AssetPrefabInfo AudioAsset;
        public bool IsDialog;
        public int ChanceOfFake;
        public float Delay;
    }
}
