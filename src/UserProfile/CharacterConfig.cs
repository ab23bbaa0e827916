using System;

namespace UserProfile
{
    /// <summary>
    /// The outfit ids, weapon (type name and level) and power mode chosen for one character.
    /// </summary>
    [Serializable]
    public class CharacterConfig
    {
        public string CharacterCode;
        public long[] PurchasableIds = new long[0];
        public string PurchasableWeaponTypeName;
        public int PurchasableWeaponLevel;
        public string PurchasablePowerModeTypeName;
    }
}
