/*
 * Defines the life item, with a fixed Id of 200000000 set in the constructor and a per-level
 * LifeCount stat; unlike the health item, it carries an AnalyticPurchasable category.
 */
using System;

namespace Info
{
    [Serializable]
    [AnalyticPurchasable(Category = "Life")]
    public class LifePurchasableItem : LevelBasePurchasableItem
    {
        public LifePurchasableLevelInfo[] PurchasableLevelInfos;

        public LifePurchasableItem()
        {
            Id = 200000000;
        }

        public override string GetName()
        {
            return "Life";
        }
    }

    [Serializable]
    public class LifePurchasableLevelInfo : PurchasableLevelInfo
    {
        [AttributeInfo(DisplayName = "خون")]
        public float LifeCount;
    }
}
