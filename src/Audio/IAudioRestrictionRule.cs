/*
 * A rule that decides, from a list of playback data, whether a requested playback is blocked.
 */
using System.Collections.Generic;

namespace Audio
{
    public interface IAudioRestrictionRule
    {
        bool IsRestricted(List<AudioPlayBackData> audioPlayBackDatas, AudioPlayBackInfo audioPlayBackInfo);
    }
}
