/// <summary>
/// Player melee weapon bought as ShortMachetesPurchasableItem.
/// </summary>
public class ShortMachetesWeapon : MeleeWeapon<Info.ShortMachetesPurchasableItem, Info.ShortMachetesPurchasableLevelInfo>
{
}
