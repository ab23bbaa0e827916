/*
 * Vetoes a game sound when the given list already holds a game sound of the same game category, so
 * each game category sounds once at a time; other request types always pass.
 */
using System.Collections.Generic;
using System.Linq;

namespace Audio
{
	public class SingleTypeAudioRestrictionRule : IAudioRestrictionRule
	{
		public bool IsRestricted(List<AudioPlayBackData> audioPlayBackDatas, AudioPlayBackInfo audioPlayBackInfo)
		{
			var gameAudioPlayBackInfo = audioPlayBackInfo as GameAudioPlayBackInfo;
			if (gameAudioPlayBackInfo == null)
			{
				return false;
			}
			return audioPlayBackDatas.Select(data => data.AudioPlayBackInfo).OfType<GameAudioPlayBackInfo>().Any(info => info.GameCategory == gameAudioPlayBackInfo.GameCategory);
		}
	}
}
