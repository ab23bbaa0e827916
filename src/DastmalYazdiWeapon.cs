/// <summary>
/// Player melee weapon bought as DastmalYazdiPurchasableItem.
/// </summary>
public class DastmalYazdiWeapon : MeleeWeapon<Info.DastmalYazdiPurchasableItem, Info.DasmalYazdiPurchasableLevelInfo>
{
}
