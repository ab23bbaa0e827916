using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Info
{
   [Serializable]
   public abstract class LevelBaseAchievementInfo : AchievementInfo
   {
      /// <summary>
      /// Reads the public AchivementLevelInfos array each subclass declares; empty when missing or unset.
      /// </summary>
      public AchivementLevelInfo[] GetAchivementLevelInfos()
      {
         var field = GetType().GetField("AchivementLevelInfos");
         var levels = field == null ? null : (Array)field.GetValue(this);
         return levels == null ? new AchivementLevelInfo[0] : Enumerable.Cast<AchivementLevelInfo>(levels).ToArray();
      }

      /// <summary>
      /// Replaces each "{Tag}" in DisplayName with ResolveDisplayNameTag(Tag, levelIndex).
      /// </summary>
      public string GetDisplayName(int levelIndex)
      {
         if (string.IsNullOrEmpty(DisplayName))
            return string.Empty;
         return Regex.Replace(DisplayName, @"\{(\w+)\}", match => ResolveDisplayNameTag(match.Groups[1].Value, levelIndex));
      }

      /// <summary>
      /// The field of that level's info, else the achievement's own field; an unknown tag stays as is.
      /// </summary>
      public virtual string ResolveDisplayNameTag(string tag, int levelIndex)
      {
         var levels = GetAchivementLevelInfos();
         object owner = levelIndex >= 0 && levelIndex < levels.Length && levels[levelIndex].GetType().GetField(tag) != null ? levels[levelIndex] : this;
         var field = owner.GetType().GetField(tag);
         return field == null ? "{" + tag + "}" : field.GetValue(owner)?.ToString() ?? string.Empty;
      }
   }
}
