/// <summary>
/// Player melee weapon bought as BrokenGlassPurchasableItem.
/// </summary>
public class BrokenGlassWeapon : MeleeWeapon<Info.BrokenGlassPurchasableItem, Info.BrokenGlassPurchasableLevelInfo>
{
}
