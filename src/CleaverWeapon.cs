/// <summary>
/// Player melee weapon bought as CleaverPurchasableItem.
/// </summary>
public class CleaverWeapon : MeleeWeapon<Info.CleaverPurchasableItem, Info.CleaverPurchasableLevelInfo>
{
}
