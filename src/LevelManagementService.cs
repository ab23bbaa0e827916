/*
 * Works out level progression from the level config and the saved progress. Levels are flattened
 * across categories in config order. Saved data comes from the storage service and is created and
 * stored on first use. A level's unlock rules compare it with its neighbour in that flat order.
 * The next non-Endless level becomes claimable once the save's total stars reach its category's
 * StarsNeeded, and a level unlocks when the level before it has a saved entry.
 * GetLastPlayableGameLevelId combines the last saved level with the claimable check to choose
 * where to resume.
 */
using System.Collections.Generic;
using System.Linq;
using Info;
using UnityEngine;

public class LevelManagementService : MonoBehaviour, ILevelManagementService
{
	/// <summary>
	/// When storage has no data, a fresh empty instance is stored before being returned, so callers
	/// never get null.
	/// </summary>
	public GameSavedData ResolveGameSavedData()
	{
		GameSavedData savedData = ServiceLocator.Resolve<IStorageService>().ResolveData<GameSavedData>();

		if (savedData == null)
		{
			savedData = new GameSavedData();
			ServiceLocator.Resolve<IStorageService>().UpdateData(savedData);
		}

		return savedData;
	}

	public void SaveGameSavedData(GameSavedData gameSavedData)
	{
		ServiceLocator.Resolve<IStorageService>().UpdateData(gameSavedData);
	}

	public int? GetNextClaimableGameLevel(int gameLevelId)
	{
		// Pairs each level with its category so the next level's StarsNeeded can be read. Endless
		// levels are dropped here, so they are never returned as the next level.
		List<CategoryLevelMap> gameLevels = InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories.SelectMany(gameLevelCategory => gameLevelCategory.GameLevelInfos,
		                                                                                                	(gameLevelCategory, gameLevelInfo) =>
		                                                                                                	new CategoryLevelMap
		                                                                                                	{
																												Category = gameLevelCategory, 
																												GameLevelInfo = gameLevelInfo
																											}).Where(map => map.GameLevelInfo.LevelOverideType != LevelOverideType.Endless).ToList();

		int currentLevelIndex = gameLevels.FindIndex(info => info.GameLevelInfo.Id == gameLevelId);

		if (currentLevelIndex < 0)
		{
			return null;
		}

		// The last non-Endless level has no successor to claim.
		if (currentLevelIndex == gameLevels.Count-1)
		{
			return null;
		}
		
		int nextGameLevelIndex = currentLevelIndex + 1;
		
		GameSavedData savedData = ResolveGameSavedData();

		// For example, if the next level's category needs 12 stars, a save with TotalStars 12
		// returns that level's id, while 11 returns null.
		if (gameLevels[nextGameLevelIndex].Category.StarsNeeded <= savedData.TotalStars)
		{
			return gameLevels[nextGameLevelIndex].GameLevelInfo.Id;	
		}
		
		return null;
	}

	public int GetLastPlayableGameLevelId()
	{
	    int? lastGameLevelPlayedId = GetLastGameLevelId();

	    // With no saved level, the first configured level is the start, Endless or not. First
	    // throws if no category has any level.
	    if (lastGameLevelPlayedId == null)
	    {
	        return InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories.SelectMany(category => category.GameLevelInfos).First().Id;
	    }

		// Moves on to the next level if it is claimable, otherwise stays on the last played one.
		int? lastAvailableGameLevelId = GetNextClaimableGameLevel(lastGameLevelPlayedId.Value);

		if (lastAvailableGameLevelId == null)
		{
			return lastGameLevelPlayedId.Value;
		}

		return lastAvailableGameLevelId.Value;
	}

    public int? GetLastGameLevelId()
    {
        GameSavedData gameSavedData = ResolveGameSavedData();

        // Config order decides which level is last. The result is the latest level in that order
        // with a saved entry, not the most recently saved one.
        int[] gameLevelIds = InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories.SelectMany(category => category.GameLevelInfos).Select(info => info.Id).ToArray();

        // Returning null here avoids the exception Last would throw when no configured id has
        // saved data.
        if (gameLevelIds.Any(i => gameSavedData.GameLevelSavedDatas.ContainsKey(i)) == false)
        {
            return null;
        }
            
        return gameLevelIds.Last(i => gameSavedData.GameLevelSavedDatas.ContainsKey(i));
    }

	public bool IsLevelLocked(int gameLevelId)
	{
	    // The queried level is kept even if it is Endless, so its lock depends on the non-Endless
	    // level before it.
	    List<GameLevelInfo> gameLevels = InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories.SelectMany(category => category.GameLevelInfos).Where(info => info.LevelOverideType != LevelOverideType.Endless || info.Id == gameLevelId).ToList();

		int currentLevelIndex = gameLevels.FindIndex(info => info.Id == gameLevelId);

		// Ids not found in the config count as locked.
		if (currentLevelIndex < 0)
		{
		    return true;
		}
              
		// The first level in flat order is always open.
		if (currentLevelIndex == 0)
		{
			return false;
		}
		
		int previousGameLevelIndex = currentLevelIndex - 1;
		
		GameSavedData savedData = ResolveGameSavedData();

		// Unlocks once the preceding level has any saved entry, whether or not Finished is set.
		return savedData.GameLevelSavedDatas.ContainsKey(gameLevels[previousGameLevelIndex].Id) == false;
	}

    public long[] GetUnlockedLevelIds()
    {
        GameSavedData gameSavedData = ResolveGameSavedData();
        
        return gameSavedData.GameLevelSavedDatas.Keys.ToArray();
	}

	/// <summary>
	/// Pairs a level with its owning category inside the flattened list.
	/// </summary>
	private class CategoryLevelMap
	{
		public GameLevelCategory Category { get; set; }
		
		public GameLevelInfo GameLevelInfo { get; set; }
	}
}
