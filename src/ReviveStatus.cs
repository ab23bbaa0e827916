/// <summary>
/// How a revive happened, if at all: none, video or coin.
/// </summary>
public enum ReviveStatus
{
    None,
    Video,
    Coin
}
