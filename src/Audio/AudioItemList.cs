/*
 * Maps audio keys to the bundle and asset holding each clip; the punch sound is the only entry.
 */
using System.Collections.Generic;

namespace Audio
{
  public static class AudioItemList
  {
    public const string Punch = "Game_Punch";

    public static Dictionary<string, AssetPrefabInfo> AudioList = new Dictionary<string, AssetPrefabInfo>
    {
      {Punch, new AssetPrefabInfo{BundleName = "player_proto", AssetName = "Punch"}},
    };
  }
}
