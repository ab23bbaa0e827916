/*
 * Music requests use the Music volume category.
 */
namespace Audio
{
	public class MusicPlayBackInfo : AudioPlayBackInfo
	{
		public override AudioCategory Category
		{
			get { return AudioCategory.Music; }
		}
	}
}
