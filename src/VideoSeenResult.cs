/// <summary>
/// Outcomes of a video request: not available, not connected, no award, or seen.
/// </summary>
public enum VideoSeenResult
{
    NotAvailable,
    NotConnected,
    NoAward,
    Seen
}
