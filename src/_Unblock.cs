// TEMPORARY (never committed): lets the build run until the real classes are written.
public static class CharacterConfigHelper
{
    public static void ConfigPurchasableSetOnCharacter(UserProfile.IUserProfileService s, Info.PurchasableSetInfo i) { throw new System.NotImplementedException(); }
    public static void ConfigPurchasableItemOnCharacter(UserProfile.IUserProfileService s, long id) { throw new System.NotImplementedException(); }
    public static void ConfigPurchasableItemOnCharacter(UserProfile.IUserProfileService s, Info.PurchasableItemInfo i) { throw new System.NotImplementedException(); }
    public static void ConfigPurchasableItemOnCharacter(UserProfile.IUserProfileService s, Info.PurchasableItemInfo i, int level) { throw new System.NotImplementedException(); }
}
public class BazzarPurchaseProvider : Purchase.IPurchaseProvider
{
    public void Refresh() { throw new System.NotImplementedException(); }
    public Task.Promise<Purchase.PurchaseSucceded, Purchase.PurchaseFailed> Purchase(string packageId, string payload) { throw new System.NotImplementedException(); }
}
