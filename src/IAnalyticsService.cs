/// <summary>
/// Reports purchases of items, sets and coins, plus video ad requests and their results.
/// </summary>
public interface IAnalyticsService
{
    void StatItemPurchase(string itemName, string category, long cost, string sku);
    void StatSetPurchase(string setName, string category, long cost, string sku);
    void StatCoinPurchase(string affiliation, string transactionId, double revenue);
    void VideoSeenRequested();
    void VideoResult(VideoSeenResult result);
}
