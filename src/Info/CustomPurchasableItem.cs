/*
 * Describes a buyable custom character item; Id returns CustomId and its setter discards writes,
 * so only CustomId can change the Id.
 */
using System;

namespace Info
{
    [Serializable]
    [AnalyticPurchasable(Category = "Custom")]
    public class CustomPurchasableItem : NoneLevelBasePurchasableItem
    {
        public string CharacterCode;
        public string Name;
        public int CustomId;
        public CharacterPartConfig CharacterPartConfig;

        public override long Id
        {
            get { return CustomId; }
            set { }
        }

        public override string GetName()
        {
            return Name;
        }
    }
}
