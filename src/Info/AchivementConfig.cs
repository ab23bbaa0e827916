/*
 * Declares serializable achievement configuration data. A base type carries an id, display name
 * and image bundle, and a non-level variant fills {FieldName} placeholders in its display name
 * from its own public fields. Each concrete achievement sets its id in its constructor, and
 * level-based ones hold an array of per-level infos with score and coin rewards plus thresholds,
 * some tagged with a parameter-kind attribute. AchivementConfig holds one field for many of these
 * kinds, and the boss-time achievement turns a BossCode tag into a character's display name.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Info
{
   [Serializable]
   public abstract class AchievementInfo
   {
      protected AchievementInfo() { }
      /// <summary>
      /// Unity serializes fields, not properties, so this id is not read from config data and comes
      /// from the subclass constructor.
      /// </summary>
      public int AchievementId { get; protected set; }
      /// <summary>
      /// The runtime class name, for example "ComboAchievement", not a configurable value.
      /// </summary>
      public string Name { get { return this.GetType().Name; } }
      public string DisplayName;
      public AssetPrefabInfo ImageBundle;
   }

   [Serializable]
   public class NoneLevelBaseAchievementInfo : AchievementInfo
   {
      public int Score;
      public int Coin;
      public string Link;
      public bool ClaimAchievementOnClick;
   
      /// <summary>
      /// Uses reflection to replace each {FieldName} with that public field's value, for example
      /// "Earn {Coin} coins" with Coin = 50 becomes "Earn 50 coins".
      /// </summary>
      public string GetDisplayName()
      {
         // A null or empty DisplayName gives an empty string, never null.
         if (string.IsNullOrEmpty(DisplayName))
            return string.Empty;

         string result = DisplayName;
         // GetFields reads the runtime type's public instance fields, so subclass and inherited
         // fields count; unknown placeholders stay as written.
         foreach (var field in this.GetType().GetFields())
         {
            // A field whose value is null inserts an empty string.
            result = result.Replace("{" + field.Name + "}", field.GetValue(this)?.ToString() ?? string.Empty);
         }

         return result;
      }
   }

   [Serializable]
   public class AchivementLevelInfo
   {
      /// <summary>
      /// Rewards for one level; subclasses add that level's threshold fields.
      /// </summary>
      public int Score;
      public int Coin;
   }
   /// <summary>
   /// Groups one instance per achievement kind for serialization; every id still comes from each
   /// type's own constructor.
   /// </summary>
   [Serializable]
   public class AchivementConfig
   {
      public RankUsAchievement RankUsAchievement;
      public TelegramAchievement TelegramAchievement;
      public InstagramAchievement InstagramAchievement;
      public CompleteProfileAchievement CompleteProfileAchievement;
      public ExplodeRadioAchievement ExplodeRadioAchievement;
      public PlayGheisarDialogAchievement PlayGheisarDialogAchievement;

      public OpenAllPowerModesAchievement OpenAllPowerModesAchievement;
      public UpgradeAnyPowerModeToEndAchievement UpgradeAnyPowerModeToEndAchievement;
      public UpgradeAllPowerModeToEndAchievement UpgradeAllPowerModeToEndAchievement;

      public ScoreAchievement ScoreAchievement;
      public TotalMoveAchievement TotalMoveAchievement;
      public OneRoundMoveAchievment OneRoundMoveAchievment;
      public HoldTimeUpAchievement HoldTimeUpAchievement;
      public StayAliveAchievement StayAliveAchievement;

      public HoldDownTimerAchievement HoldDownTimerAchievement;

      public DontUsePowerModeAchievement DontUsePowerModeAchievement;

      public PickSpecificPowerUpAchievement PickSpecificPowerUpAchievement;

      public TotalKillEnemyAchievement TotalKillEnemyAchievement;
      public UseSpecificPowerModeInOneRoundAchievement UseSpecificPowerModeInOneRoundAchievement;
      public TotalUseSpecificPowerModeAchievement TotalUseSpecificPowerModeAchievement;

      public HoldHealthInSpecificTimeAchievement HoldHealthInSpecificTimeAchievement;

      public ComboAchievement ComboAchievement;

      public ReviveAchievement ReviveAchievement;

      public TotalPlayGameAchievement TotalPlayGameAchievement;
      public KillWithoutTakeDamageAchievement KillWithoutTakeDamageAchievement;
      public KillAllEnemyTypesAchievement KillAllEnemyTypesAchievement;
      public KillSpecificWithDastalYazdiAchievement KillSpecificWithDastalYazdiAchievement;
      public KillSpecificWithCleaverAchievement KillSpecificWithCleaverAchievement;
      public KillSpecificWithMachetesAchievement KillSpecificWithMachetesAchievement;
      public KillSpecificWithKnifeAchievement KillSpecificWithKnifeAchievement;
      public TotalKillEnemyWithPowerModeAchievement TotalKillEnemyWithPowerModeAchievement;
      public PurchaseFromMarketAchievement PurchaseFromMarketAchievement;

   }

   /// <summary>
   /// Tags a level-info field with the kind of parameter it holds; it can be applied only to
   /// fields.
   /// </summary>
   [AttributeUsage(AttributeTargets.Field)]
   public class AchievementLevelParameterAttribute : Attribute
   {
      public AchievementLevelParameterAttribute(AchievementLevelParameterType parameterType)
      {
         ParameterType = parameterType;
      }

      public AchievementLevelParameterType ParameterType { get; set; }
   }

   [Serializable]
   public class ComboAchievement : LevelBaseAchievementInfo
   {
      /// <summary>
      /// Each concrete type sets a fixed id here, and a new type should not reuse any id already
      /// assigned in this file.
      /// </summary>
      public ComboAchievement()
      {
         AchievementId = 100;
      }

      /// <summary>
      /// One entry per achievement level, indexed by level number.
      /// </summary>
      public ComboAchievementLevelInfo[] AchivementLevelInfos;
   }

   [Serializable]
   public class ComboAchievementLevelInfo : AchivementLevelInfo
   {
      public int Count;
   }
   [Serializable]
   public class CompleteProfileAchievement : NoneLevelBaseAchievementInfo
   {
      public CompleteProfileAchievement()
      {
         AchievementId = 200;

      }
   }
   [Serializable]
   public class DontUsePowerModeAchievement : LevelBaseAchievementInfo
   {
      public DontUsePowerModeAchievement()
      {
         AchievementId = 300;
      }
      public DontUsePowerModeAchievementLevelInfo[] AchivementLevelInfos;
   }

   [Serializable]
   public class DontUsePowerModeAchievementLevelInfo : AchivementLevelInfo
   {
      /// <summary>
      /// Duration is a float here but an int in HoldHealthInSpecificTimeAchievementLevelInfo,
      /// though both carry the same Duration tag.
      /// </summary>
      [AchievementLevelParameter(AchievementLevelParameterType.Duration)]
      public float Duration;
   }

   [Serializable]
   public class ExplodeRadioAchievement : NoneLevelBaseAchievementInfo
   {
      public ExplodeRadioAchievement()
      {
         AchievementId = 3800;
      }
   }

   [Serializable]
   public class GetFreeCoinAchievement : LevelBaseAchievementInfo
   {
      public GetFreeCoinAchievement()
      {
         AchievementId = 400;

      }
      public GetFreeCoinAchievementLevelInfo[] AchivementLevelInfos;
   }

   [Serializable]
   public class GetFreeCoinAchievementLevelInfo : AchivementLevelInfo
   {
      public int Count;
   }
   [Serializable]
   public class HoldDownTimerAchievement : LevelBaseAchievementInfo
   {
      /// <summary>
      /// The timer sits on the achievement and is shared by all levels, while each level sets only
      /// its Count.
      /// </summary>
      public float Timer;
      public HoldDownTimerAchievement()
      {
         AchievementId = 500;
      }
      public HoldDownTimerAchievementLevelInfo[] AchivementLevelInfos;
   }

   [Serializable]
   public class HoldDownTimerAchievementLevelInfo : AchivementLevelInfo
   {
      public int Count;
   }
   [Serializable]
   public class HoldHealthInSpecificTimeAchievement : LevelBaseAchievementInfo
   {
      public HoldHealthInSpecificTimeAchievement()
      {
         AchievementId = 600;
      }
      public HoldHealthInSpecificTimeAchievementLevelInfo[] AchivementLevelInfos;
   }

   [Serializable]
   public class HoldHealthInSpecificTimeAchievementLevelInfo : AchivementLevelInfo
   {
      [AchievementLevelParameter(AchievementLevelParameterType.Duration)]
      public int Duration;
      /// <summary>
      /// Health is a per-level threshold that goes with that level's Duration.
      /// </summary>
      public float Health;
   }
   [Serializable]
   public class HoldTimeUpAchievement : LevelBaseAchievementInfo
   {
      public HoldTimeUpAchievement()
      {
         AchievementId = 700;
      }
      public HoldTimeUpAchievementLevelInfo[] AchivementLevelInfos;
   }

   [Serializable]
   public class HoldTimeUpAchievementLevelInfo : AchivementLevelInfo
   {
      /// <summary>
      /// Unlike HoldDownTimerAchievement, each level here has its own Timer alongside its Duration.
      /// </summary>
      public float Timer;
      [AchievementLevelParameter(AchievementLevelParameterType.Duration)]
      public float Duration;
   }
   [Serializable]
   public class InstagramAchievement : NoneLevelBaseAchievementInfo
   {
      public InstagramAchievement()
      {
         AchievementId = 800;
      }
   }
   [Serializable]
   public class KillAllEnemyTypesAchievement : NoneLevelBaseAchievementInfo
   {
      public KillAllEnemyTypesAchievement()
      {
         AchievementId = 900;
      }
   }
   [Serializable]
   public class KillBossLessThanTimeAchievement : LevelBaseAchievementInfo
   {
      public KillBossLessThanTimeAchievement()
      {
         AchievementId = 1100;

      }
      public KillBossLessThanTimeAchievementLevelInfo[] AchivementLevelInfos;

      /// <summary>
      /// Handles only the BossCode tag, turning the level's boss code into a character display
      /// name; every other tag goes to the base handling.
      /// </summary>
      public override string ResolveDisplayNameTag(string tag, int levelIndex)
      {
         if (tag == "BossCode")
         {
            // levelIndex must be a valid index into AchivementLevelInfos, and a null or empty
            // BossCode yields an empty string.
            if (String.IsNullOrEmpty(AchivementLevelInfos[levelIndex].BossCode))
               return string.Empty;
            // LINQ First throws InvalidOperationException when no AI character info has a matching
            // Code.
            return InfoResolver.ThugInfo.AiCharacterInfo.First(info => info.Code == AchivementLevelInfos[levelIndex].BossCode).DisplayName;
         }
         return base.ResolveDisplayNameTag(tag, levelIndex);
      }
   }

   [Serializable]
   public class KillBossLessThanTimeAchievementLevelInfo : AchivementLevelInfo
   {
      /// <summary>
      /// Matched against AiCharacterInfo codes to produce the {BossCode} display text.
      /// </summary>
      public string BossCode;
      [AchievementLevelParameter(AchievementLevelParameterType.Duration)]
      public float Duration;
   }
   [Serializable]
   public class KillBossesInSpecificTimeAchievement : LevelBaseAchievementInfo
   {
      public KillBossesInSpecificTimeAchievement()
      {
         AchievementId = 1000;

      }
      public KillBossesInSpecificTimeAchievementLevelInfo[] AchivementLevelInfos;
   }
   [Serializable]
   public class KillBossesInSpecificTimeAchievementLevelInfo : AchivementLevelInfo
   {
      /// <summary>
      /// Number of bosses to kill, paired with this level's Duration.
      /// </summary>
      public int Count;
      [AchievementLevelParameter(AchievementLevelParameterType.Duration)]
      public float Duration;
   }
}
