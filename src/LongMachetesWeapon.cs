/// <summary>
/// Player melee weapon bought as LongMachetesPurchasableItem.
/// </summary>
public class LongMachetesWeapon : MeleeWeapon<Info.LongMachetesPurchasableItem, Info.LongMachetesPurchasableLevelInfo>
{
}
