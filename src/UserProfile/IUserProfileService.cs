/*
 * Contract for everything kept about the player: level progress and saved scene data, character
 * configs, equipped weapons and power modes, and achievements. It also covers purchased or rented
 * items and sets, score and coins, tutorial flags and assorted settings. Most members are
 * synchronous getters and setters. A few, such as reclaiming all achievements, fetching user
 * achievements and the first-login update, return promises instead.
 */
using System;
using Task;
using UnityEngine;

namespace UserProfile
{
    public interface IUserProfileService
    {
        /// <summary>
        /// The caller's resetStatus flag controls whether the call also resets the first-start
        /// status.
        /// </summary>
        bool IsFirstApplicationStart(bool resetStatus);
        void SetLastLevel(Level level);
        Level ResolveLastLevel();
        Level[] ResolveLevelsSavedData();
        void UpdateLevel(Level level);
        CharacterConfig[] ResolveCharactersConfig();
        void UpdateCharacter(CharacterConfig characterConfig);
        int GetUserLevelRank();
        int GetUserRankId();
        string ResolveLastCharactar();
        void SetLastCharacter(string character);
        string[] ResolveLastEquippedWeapons();
        void UpdateLastEquippedWeapons(string[] weapons);
        string[] ResolveLastEquippedPowerModes();
        void UpdateLastEquippedPowerModes(string[] powerModes);
        /// <summary>
        /// Generic claim for achievements without levels. The type parameter names the achievement,
        /// so no level index is needed.
        /// </summary>
        void ClaimAchievement<T>()
            where T : Info.NoneLevelBaseAchievementInfo;
        /// <summary>
        /// Level-based achievements also need the index of the level being claimed.
        /// </summary>
        void ClaimAchievement<T>(int achivementLevelIndex)
            where T : Info.LevelBaseAchievementInfo;
        /// <summary>
        /// These Type-based overloads mirror the generic ones, but the base-type check moves from
        /// compile time to run time.
        /// </summary>
        void ClaimAchievement(System.Type noneLevelBaseType);
        void ClaimAchievement(System.Type levelBaseType, int achivementLevelIndex);
        void ClaimAchievement(Info.NoneLevelBaseAchievementInfo achievement);
        void ClaimAchievement(Info.LevelBaseAchievementInfo achievement, int achivementLevelIndex);
        Promise ReclaimAllAchievements();
        void AddScoreAndCoin(int score, int coin);
        bool IsAchievementClaimed<T>() where T : Info.NoneLevelBaseAchievementInfo;
        /// <summary>
        /// Lookups of a claimed achievement and of the next claimable one accept any
        /// AchievementInfo type, either as a generic or as a Type.
        /// </summary>
        ClaimedAchievment<T> GetClaimedAchievement<T>() where T : Info.AchievementInfo;
        ClaimedAchievment GetClaimedAchievement(System.Type achivementType);
        ClaimedAchievment<T> GetNextClaimableAchievement<T>() where T : Info.AchievementInfo;
        ClaimedAchievment GetNextClaimableAchievement(System.Type achivementType);

        void ItemPurchased(long itemId);
        /// <summary>
        /// Rentals take a duration, while purchases take only the id.
        /// </summary>
        void ItemRented(long itemId, TimeSpan rentDuration);
        void UpdateItemPurchased(long[] itemIds);
        void SetPurchased(long setId);
        void SetRented(long setId, TimeSpan rentDuration);
        void UpdateSetPurchased(long[] setIds);
        /// <summary>
        /// The level is nullable, so callers must handle a null result.
        /// </summary>
        int? GetLevelBasePurchasableItemLevel<T>() where T : Info.LevelBasePurchasableItem;
        int? GetLevelBasePurchasableItemLevel(Type type);
        int? GetGearLevelBasePurchasableItemLevel(Type type);

        bool IsNoneLevelBasePurchaseItemPurchased(long purchaseId);
        bool IsGearNoneLevelBasePurchaseItemPurchased(long purchaseId);

        ComplitionPromise<long[]> GetUserAchivements();
        Promise UpdateUserDataForFirstLogin();

        SceneSavedData ResolveSceneSavedData(LevelData levelData);
        void SaveSceneSavedData(LevelData levelData, SceneSavedData sceneSavedData);
        void SetActivePostProcessId(long? postProcessId);
        long? GetActivePostProcessId();
        int? GetLastAlneNixAdvertisemntVideoId();

        void SetLastAlneNixAdvertisementVideoId(int? id);
        /// <summary>
        /// Tutorial flags are kept per TutorialState value and are read and written by this pair.
        /// </summary>
        bool IsTutorialPlayed(TutorialState state);
        void SetIsTutorialPlayed(TutorialState state, bool isPlayed);
        long[] GetPurchasableItemIds();
        long[] GetPurchasableSetIds();

        void PurgeCharacterConfig();

        void GetEidi();
        bool IsEidiTaken();
    }
    /// <summary>
    /// Tutorials tracked by IsTutorialPlayed and SetIsTutorialPlayed.
    /// </summary>
    public enum TutorialState
    {
        Control, PowerUp
    }
}
