/// <summary>
/// Loads and saves game progress and answers which levels are locked, unlocked or next.
/// </summary>
public interface ILevelManagementService
{
    GameSavedData ResolveGameSavedData();
    void SaveGameSavedData(GameSavedData gameSavedData);
    int? GetNextClaimableGameLevel(int gameLevelId);
    int GetLastPlayableGameLevelId();
    int? GetLastGameLevelId();
    bool IsLevelLocked(int gameLevelId);
    long[] GetUnlockedLevelIds();
}
