/*
 * Serializable data classes that hold the configuration for characters, attacks, combos, hit
 * displays, tutorials, music, menu touch sounds and ranks. Unity can serialize classes marked
 * [Serializable] as nested fields. Nearly all members are plain fields set from outside, and only
 * two compute anything. CharacterInfo.DifficultyRatio scores a character from its weakest attack
 * and its health. MusicInfo.ContainsBundle tells whether any music entry comes from a given asset
 * bundle. AiCharacterInfo extends CharacterInfo, so AI characters carry the same attack list and
 * difficulty score, plus their own AI, scoring and audio settings.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using UnityEngine;

namespace Info
{
    [Serializable]
    public class CharacterInfo
    {
        public AttackInfo[] AttackInfos;
        public AssetPrefabInfo Character;
        public string Code;
        public string DisplayName;
        public string ControllerClassName;

        /// <summary>
        /// Returns the cube of the base-10 log of the smallest attack damage times Health, so it
        /// climbs steeply as either grows. Example: a weakest attack of 10 and Health of 100 give
        /// log10(1000) = 3, and 3 cubed is 27.
        /// </summary>
        public float DifficultyRatio
        {
            get
            {
                // A character with no attacks scores 0, so Min is never called on an empty
                // sequence, where it would throw.
                if (AttackInfos == null || AttackInfos.Length == 0)
                {
                    return 0;
                }
                // A product below 1 gives a negative log and so a negative result, and a product
                // of exactly 0 gives negative infinity.
                float ratio = (float)(Math.Log10(AttackInfos.Min(info => info.DamgeAmount) * Health));
                return (ratio * ratio) * ratio;
            }
        }

        /// <summary>
        /// Multiplied by the weakest attack's damage in DifficultyRatio.
        /// </summary>
        public float Health;
        public CharacterDisplayConfig CharacterDisplayConfig;
        public string DownImpactParticleBoneName;
        public string MiddleImpactParticleBoneName;
        public string UpImpactParticleBoneName;
        public float MaxSpeed;
        public string OverrideAudioCharacterCode;
        public PawnAudioInfo PawnAudioInfo;
        public ComboConfig ComboConfig;
    }

    [Serializable]
    public class ComboConfig
    {
        public float ComboIgnoreTime;
        public int AttackCount;
        public int ComboScoreMultiplerMaxCount;
        public float ComboDamageMultiplier;
    }

    [Serializable]
    public class EnemyDamageHitInfo
    {
        public Color FullHealthColor;
        public Color MediumHealthColor;
        public Color LowHealthColor;
        public float HealthBarTime;
    }

    [Serializable]
    public class AiCharacterInfo : CharacterInfo
    {
        public AiCharacterType CharacterType;
        public int TimerIncreaseValue;
        public int ScoreAddWhenKilled;
        public AiPawnAudioData AiPawnAudio;
        public BaseRegularAiConfig AiConfig;
    }

    [Serializable]
    public class AttackInfo
    {
        public string AnimationName;
        public string BoneName;
        /// <summary>
        /// Only the smallest DamgeAmount across all of a character's attacks enters
        /// DifficultyRatio.
        /// </summary>
        public float DamgeAmount;
        public float Distance;
        public bool ForcePawnToDown;
        public ImpactPosition ImpactPosition;
        public AssetPrefabInfo ImpactParticle;
        public float ImpactParticleDelay;
        public bool IsVibration;
        public Audio.AudioData[] AttackAudio;
        public bool PlayAudioOnNotAffectedAttack;
    }

    [Serializable]
    public class CharacterDisplayConfig
    {
        public CharacterDisplayPart[] Parts;
    }

    [Serializable]
    public class CharacterDisplayPart
    {
        public string Name;
        public string[] Transforms;
    }


    [Serializable]
    public class CharacterPartConfig
    {
        public string PartName;
        public AssetPrefabInfo[] Parts;
    }

    [Serializable]
    public class CharacterAnimationInfo
    {
        public string Code;
        public string AnimationName;
    }

    [Serializable]
    public class HintInfo
    {
        public string Text;
        public string TextBy;
        public Sprite image;
    }

    [Serializable]
    public class PoemInfo
    {
        public string Mesra1;
        public string Mesra2;
        public string PoemBy;
        public Sprite Image;
        public string Address;
    }

    [Serializable]
    public class TutorialConfig
    {
        public Color LeftColor;
        public Color RightColor;
        public AnimationCurve StartupCurve;
        public float TotalMoveNeeded;
        public float TimerStartDelay;
        public float TimerDuration;
        public float PowerModeDuration;
        public float HealthDuration;
        public float WeaponDuration;
        public Audio.AudioData[] TutorialMove;
        public Audio.AudioData[] TutorialTotalMoveCompleted;
        public Audio.AudioData[] TutorialAttack;
        public Audio.AudioData[] TutorialAttackCompleted;
        public Audio.AudioData[] TutorialTimer;
        public Audio.AudioData[] TutorialPowerMode;
        public Audio.AudioData[] TutorialHealth;
        public Audio.AudioData[] TutorialWeapon;
        public Audio.AudioData[] TutorialSkip;
    }

    [Serializable]
    public class DamageHitDisplayInfo
    {
        public float Duration;
        public float Speed;
        public Color RegularColor;
        public Color DeathColor;
        public float DamageRatio;
    }

    [Serializable]
    public class MusicInfo
    {
        public Audio.AudioData[] MenuMusics;
        public Audio.AudioData[] GameMusic;
        public Audio.AudioData[] GameOverMusic;
        public Audio.AudioData[] BossMusic;

        /// <summary>
        /// Returns true at the first entry whose audio asset's BundleName equals bundleName, and
        /// stops there. It checks menu, game, game-over and boss music in that order, with an
        /// exact, case-sensitive string comparison.
        /// </summary>
        public bool ContainsBundle(string bundleName)
        {
            return MenuMusics.Any(data => data.AudioAsset.BundleName == bundleName) ||
                GameMusic.Any(data => data.AudioAsset.BundleName == bundleName) ||
                GameOverMusic.Any(data => data.AudioAsset.BundleName == bundleName) ||
                BossMusic.Any(data => data.AudioAsset.BundleName == bundleName);
        }
    }

    [Serializable]
    public class MenuTouch
    {
        public Audio.AudioData[] CharacterPreviewTouch;
        public Audio.AudioData[] OldRadioButtonTouch;
        public Audio.AudioData[] OldRadioButtonBroken;
    }

    [Serializable]
    public class UserRankInfo
    {
        public Rank[] Ranks;
    }

    [Serializable]
    public class Rank
    {
        public int Id;
        public int Level;
        public string Name;
        public AssetPrefabInfo Image;
    }
}
