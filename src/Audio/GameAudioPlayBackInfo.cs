/*
 * Game sounds use the GameSound volume and carry a sub-category for restriction rules.
 */
namespace Audio
{
	public class GameAudioPlayBackInfo:AudioPlayBackInfo
	{
		public override AudioCategory Category
		{
			get
			{
				return AudioCategory.GameSound;
			}
		}

		public AudioGameCategory GameCategory { get; set; }
	}
}
