/*
 * Abstract base for power-mode shop items, adding trigger audio and deriving the power action name
 * from the class name; its level info adds cooldown and boss damage stats.
 */
using System;
using Audio;

namespace Info
{
    [Serializable]
    [AnalyticPurchasable(Category = "PowerMode")]
    public abstract class PowerModePurchasableItem : LevelBasePurchasableItem
    {
        public AudioData[] TriggerAudio;

        public string GetSpawnablePowerModeName()
        {
            // Class names must end in "PurchasableItem", e.g. OochPurchasableItem becomes
            // OochPowerAction; a shorter name makes Substring throw.
            return GetType().Name.Substring(0, GetType().Name.Length - "PurchasableItem".Length) + "PowerAction";
        }
    }

    [Serializable]
    public class PowerModePurchasableLevelInfo : PurchasableLevelInfo
    {
        /// <summary>
        /// ReverseDuration makes ResolveFloatValue invert this stat, so a shorter cooldown rates
        /// higher.
        /// </summary>
        [AttributeInfo(DisplayName = "زمان", AttributeType = AttributeType.ReverseDuration)]
        public float CoolDownTime;

        [AttributeInfo(DisplayName = "قدرت غول کشی", AttributeType = AttributeType.None)]
        public float BossDamage;
    }

}
