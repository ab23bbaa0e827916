/// <summary>
/// Player melee weapon bought as KnifePurchasableItem.
/// </summary>
public class KnifeWeapon : MeleeWeapon<Info.KnifePurchasableItem, Info.KnifePurchasableItemLevelInfo>
{
}
