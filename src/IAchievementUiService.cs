/// <summary>
/// Receives a claimed achievement together with a level index.
/// </summary>
public interface IAchievementUiService
{
    void AchievementClaimed(Info.AchievementInfo achievement, int levelIndex);
}
