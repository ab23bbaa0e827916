/// <summary>
/// Plays a video ad per zone, returning a promise, and controls the ad wall's visibility and
/// position.
/// </summary>
public interface IAdvertisementService
{
    Task.Promise ShowVideo(VideoZone videoZone);
    void ShowWall();
    void HideWall();
    void ChangeWallPosition(WallAdvertisementInfo advertisementInfo);
    void WallAllTimeInActive();
    Task.ComplitionPromise<bool> IsShowAlneNixAdvertisementOnStartupCapable();
}
