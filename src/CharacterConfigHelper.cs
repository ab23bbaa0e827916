/*
 * Equips purchased items on a character's config and saves each change through
 * profile.UpdateCharacter. Sets and single custom items both go through EquipCustomItems, while
 * weapons and power modes are written per character code. ResolveConfig supplies the config, and
 * makes a new one when the profile has none for that code.
 */
using System.Linq;
using Info;
using UserProfile;

/// <summary>
/// Equips what was just bought or granted on the matching character config and saves it.
/// </summary>
public static class CharacterConfigHelper
{
    public static void ConfigPurchasableSetOnCharacter(IUserProfileService profile, PurchasableSetInfo setInfo)
    {
        EquipCustomItems(profile, setInfo.CharacterCode,
            InfoResolver.ThugInfo.PurchasableItemConfig.CustomPurchasableItems.Where(item => item.SetId == setInfo.Id).ToArray());
    }

    /// <summary>
    /// Leveled items are found by any id from Id to Id + levels - 1.
    /// </summary>
    public static void ConfigPurchasableItemOnCharacter(IUserProfileService profile, long purchaseItemId)
    {
        // Only the first info that matches the id is used, because the loop returns straight after
        // configuring it.
        foreach (var info in InfoResolver.ThugInfo.GetPurchasableItemInfos())
        {
            var levelBase = info as LevelBasePurchasableItem;
            var level = (int) (purchaseItemId - info.Id);
            // An item without levels matches only its exact id. A leveled item matches Id up to Id
            // + levels - 1: with Id 100 and 3 levels, ids 100 to 102 match, and 102 gives level 2.
            if (levelBase == null ? level == 0 : level >= 0 && level < levelBase.GetPurchasableLevelInfos().Length)
            {
                ConfigPurchasableItemOnCharacter(profile, info, level);
                return;
            }
        }
    }

    public static void ConfigPurchasableItemOnCharacter(IUserProfileService profile, PurchasableItemInfo item, int level = 0)
    {
        if (item is CustomPurchasableItem custom)
            EquipCustomItems(profile, custom.CharacterCode, new[] {custom});
        else if (item is PostProcessPurchasableItem)
            profile.SetActivePostProcessId(item.Id);
        else if (item is WeaponPurchasableItem || item is PowerModePurchasableItem)
            foreach (var code in ((LevelBasePurchasableItem) item).CharacterCodes.DefaultIfEmpty(InfoResolver.ThugInfo.PlayableCharacters.First().Code))
            {
                // An item with no character codes is applied to the first playable character.
                var config = ResolveConfig(profile, code);
                if (item is WeaponPurchasableItem)
                {
                    // The item's runtime type name is stored, not its id. A weapon also stores its
                    // level, while a power mode stores only its type name.
                    config.PurchasableWeaponTypeName = item.GetType().Name;
                    config.PurchasableWeaponLevel = level;
                }
                else
                    config.PurchasablePowerModeTypeName = item.GetType().Name;
                profile.UpdateCharacter(config);
            }
    }

    /// <summary>
    /// The items replace whatever the character wore on the same parts.
    /// </summary>
    private static void EquipCustomItems(IUserProfileService profile, string characterCode, CustomPurchasableItem[] items)
    {
        // A null character code falls back to the first playable character.
        var config = ResolveConfig(profile, characterCode ?? InfoResolver.ThugInfo.PlayableCharacters.First().Code);
        // An item without a part config yields a null part name, and it then matches other custom
        // items that also lack one.
        var parts = items.Select(item => item.CharacterPartConfig?.PartName).ToArray();
        // Drops owned custom ids on a part used by any new item and appends the new ids. Distinct
        // stops an already equipped id from appearing twice.
        config.PurchasableIds = config.PurchasableIds.Where(id => !InfoResolver.ThugInfo.PurchasableItemConfig.CustomPurchasableItems
                .Any(item => item.Id == id && parts.Contains(item.CharacterPartConfig?.PartName)))
            .Concat(items.Select(item => item.Id)).Distinct().ToArray();
        profile.UpdateCharacter(config);
    }

    private static CharacterConfig ResolveConfig(IUserProfileService profile, string characterCode)
    {
        // A new config stays unsaved until UpdateCharacter is called with it.
        return profile.ResolveCharactersConfig().FirstOrDefault(config => config.CharacterCode == characterCode)
               ?? new CharacterConfig {CharacterCode = characterCode};
    }
}
