/*
 * Defines the health item, with a fixed Id of 201000000 set in the constructor, and its per-level
 * MaxHealth stat, whose AttributeInfo display name ResolveLevelBaseAttributes reports.
 */
using System;

namespace Info
{
    [Serializable]
    public class HealthPurchasableItem : LevelBasePurchasableItem
    {
        public HealthPurchasableLevelInfo[] PurchasableLevelInfos;

        public HealthPurchasableItem()
        {
            Id = 201000000;
        }

        public override string GetName()
        {
            return "Health";
        }
    }

    [Serializable]
    public class HealthPurchasableLevelInfo : PurchasableLevelInfo
    {
        [AttributeInfo(DisplayName = "جون")]
        public float MaxHealth;
    }
}
