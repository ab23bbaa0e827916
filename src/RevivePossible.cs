/// <summary>
/// Which revive routes are available: video, coin, or both.
/// </summary>
public enum RevivePossible
{
    Video,
    Coin,
    Both
}
