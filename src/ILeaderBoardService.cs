/// <summary>
/// Fetches top regions, popular regions and rank info, each through a promise.
/// </summary>
public interface ILeaderBoardService
{
    Task.ComplitionPromise<TopRegion[]> RsolveTopRegions();
    Task.ComplitionPromise<PopularRegion[]> ResolvePopularRegion();
    Task.ComplitionPromise<AllRankInfo> ResolveAllRankInfo();
}
