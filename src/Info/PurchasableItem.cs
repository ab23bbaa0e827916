/*
 * Defines the shop item model and reflection helpers over it. Level-based items expose a public
 * PurchasableLevelInfos array with per-level cost, images and stats, while non-level items hold a
 * single cost and set id. ResolveLevelBaseAttributes collects a level's AttributeInfo-marked stats
 * with their highest and lowest values across items, and LevelBaseAttributeInfo scales each into a
 * ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Info
{
    [Serializable]
    public abstract class PurchasableItemInfo
    {
        public ProfileCategory ProfileCategory;
        public string Description;

        public abstract string GetName();

        /// <summary>
        /// Virtual so subclasses can map Id onto another field, as the custom and post-process
        /// items do.
        /// </summary>
        public virtual long Id { get; set; }
    }

    [Serializable]
    public class PurchasableItemConfig
    {
        public PurchasableSetInfo[] PurchasableSetInfos;

        //Items
        public CustomPurchasableItem[] CustomPurchasableItems;
        public PostProcessPurchasableItem[] PostProcessPurchasableItems;
        
        public KnifePurchasableItem KnifePurchasableItem;
        public LongMachetesPurchasableItem LongMachetesPurchasableItem;
        public CleaverPurchasableItem CleaverPurchasableItem;
        public BrokenGlassPurchasableItem BrokenGlassPurchasableItem;
        public StickPurchasableItem StickPurchasableItem;
        public DastmalYazdiPurchasableItem DastmalYazdiPurchasableItem;
        public OochPurchasableItem OochPurchasableItem;
        public BrickPurchasableItem BrickPurchasableItem;
        public KaftarPurchasableItem KaftarPurchasableItem;
        public BabaKaramPurchasableItem BabaKaramPurchasableItem;

        public LifePurchasableItem LifePurchasableItem;
        public HealthPurchasableItem HealthPurchasableItem;
    }

    /// <summary>
    /// Subclasses must declare a public array field named exactly PurchasableLevelInfos; the
    /// methods below find it by that name through reflection.
    /// </summary>
    [Serializable]
    public abstract class LevelBasePurchasableItem : PurchasableItemInfo
    {
        public string DisplayName;
        public string[] CharacterCodes;

        private PurchasableLevelInfo[] _purchasableLevelInfos;

        /// <summary>
        /// Reads that field by reflection into a new array on every call; a subclass without the
        /// field gets an empty array.
        /// </summary>
        public PurchasableLevelInfo[] GetPurchasableLevelInfos()
        {
            if (GetType().GetField("PurchasableLevelInfos") == null)
                return new PurchasableLevelInfo[] { };
            return ((Array) (GetType().GetField("PurchasableLevelInfos").GetValue(this))).Cast<PurchasableLevelInfo>()
                .ToArray();
        }
    }
    [Serializable]
    public abstract class NoneLevelBasePurchasableItem : PurchasableItemInfo
    {
        public long SetId;
        public int Cost;
        public bool DefaultBought;
        public AssetPrefabInfo ImageBundle;
    }

    [Serializable]
    public class PurchasableLevelInfo
    {
        public string DisplayName;
        [Multiline]
        public string Description;
        public int Cost;
        public bool DefaultBought;
        public AssetPrefabInfo ImageBundle;
        public AssetPrefabInfo BackImageBundle;
    }

    [Serializable]
    public class PurchasableSetInfo
    {
        public string CharacterCode;
        public long Id;
        public string Name;
        public int Cost;
        public AssetPrefabInfo ImageBundle;
    }

    /// <summary>
    /// Marks a level-info field as a displayable stat; only fields carrying it are reported by
    /// ResolveLevelBaseAttributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AttributeInfoAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public AttributeType AttributeType { get; set; }
    }
    public static class LevelBasePurchasableItemExtentions 
    {
        /// <summary>
        /// Builds one entry per AttributeInfo-marked field of this item's level-info type, holding
        /// the value at levelIndex plus that field's highest and lowest value over all levels of
        /// all given items.
        /// </summary>
        public static LevelBaseAttributeInfo[] ResolveLevelBaseAttributes(
            this LevelBasePurchasableItem purchasableItem, LevelBasePurchasableItem[] levelBasePurchasableItems,
            int levelIndex)
        {

            // Unlike GetPurchasableLevelInfos, this assumes the field exists; an item type without
            // PurchasableLevelInfos makes the next line throw.
            var levelInfosFieldInfo = purchasableItem.GetType().GetField("PurchasableLevelInfos");
            var levelInfoType = levelInfosFieldInfo.FieldType.GetElementType();
            var infos = new List<LevelBaseAttributeInfo>();
            var purchasableLevels = purchasableItem.GetPurchasableLevelInfos();
            // levelIndex must be within the item's level array, or indexing throws.
            var currentLevelInfo = purchasableLevels[levelIndex];
            foreach (var fieldInfo in levelInfoType.GetFields())
            {
                AttributeInfoAttribute attr =
                    fieldInfo.GetCustomAttributes(typeof(AttributeInfoAttribute), true).FirstOrDefault() as
                        AttributeInfoAttribute;
                if (attr == null) continue;

                bool invert = false;
                // Only ReverseDuration sets Invert, meaning a lower value is better; an
                // AttributeType value not listed here throws.
                switch (attr.AttributeType)
                {
                    case AttributeType.None:
                        break;
                    case AttributeType.Duration:
                        break;
                    case AttributeType.ReverseDuration:
                        invert = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // GetValue throws on level infos of unrelated types, so the Where filter keeps
                // only those that have this field. For CoolDownTime levels 10, 8 and 5, this gives
                // 10 and the query below gives 5; with no match, Max returns null, which
                // ResolveFloat reads as 0.
                var maxValue = levelBasePurchasableItems
                    .SelectMany(item => item.GetPurchasableLevelInfos())
                    .Where(info =>
                    {
                        try
                        {
                            fieldInfo.GetValue(info);
                            return true;
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    })
                    .Max(info => fieldInfo.GetValue(info));
                var minValue = levelBasePurchasableItems
                    .SelectMany(item => item.GetPurchasableLevelInfos())
                    .Where(info =>
                    {
                        try
                        {
                            fieldInfo.GetValue(info);
                            return true;
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    })
                    .Min(info => fieldInfo.GetValue(info));
                infos.Add(new LevelBaseAttributeInfo
                {
                    Name = fieldInfo.Name,
                    DisplayName = attr.DisplayName,
                    Value = fieldInfo.GetValue(currentLevelInfo),
                    MaxValue = maxValue,
                    MinValue = minValue,
                    Invert = invert,
                    AttributeType = attr.AttributeType
                });
            }
            return infos.ToArray();
        }

        /// <summary>
        /// Recurses up BaseType, adding each type's public fields, and stops at object.
        /// </summary>
        static List<FieldInfo> GetAllFields(this Type type)
        {
            if (type == typeof(object)) return new List<FieldInfo>();
            var list = type.GetFields().ToList();
            list.AddRange(GetAllFields(type.BaseType));
            return list;
        }

        /// <summary>
        /// Looks up the level the user profile stores for this item type; returns null when none is
        /// stored, otherwise that entry of the level array.
        /// </summary>
        public static PurchasableLevelInfo GetLevel(this LevelBasePurchasableItem purchasableItem)
        {
            var level = ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetLevelBasePurchasableItemLevel(purchasableItem.GetType());
            if (!level.HasValue)
                return null;
            return purchasableItem.GetPurchasableLevelInfos()[level.Value];
        }
    }
    public class LevelBaseAttributeInfo
    {
        public object Value { get; set; }
        public object MaxValue { get; set; }
        public object MinValue { get; set; }
        public bool Invert { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public AttributeType AttributeType { get; set; }
        /// <summary>
        /// Normally the result is value / max, ignoring min: MaxHealth levels 100, 150, 200 give
        /// 150 / 200 = 0.75. Inverted, it is (max - value) / (max - min): cooldowns 10, 8, 5 with
        /// value 8 give 2 / 5 = 0.4, so shorter is higher. A max of zero or below, or max equal to
        /// min when inverted, yields 0.
        /// </summary>
        public float ResolveFloatValue()
        {
            float val = ResolveFloat(Value);
            float max = ResolveFloat(MaxValue);
            float min = ResolveFloat(MinValue);

            if (!Invert)
            {
                return max > 0 ? val / max : 0;
            }
            if (max <= 0)
                return 0;
            if ((max - min) <= 0)
                return 0;

            return (max - val)/(max - min);
        }

        /// <summary>
        /// Floats pass through and TimeSpans become seconds; other values, such as int fields, go
        /// through Convert.ChangeType, which throws if the value cannot become a float.
        /// </summary>
        public static float ResolveFloat(object val)
        {
            if (val == null)
                return 0;
            if (val is float)
                return (float)val;
            if (val is System.TimeSpan)
                return (float)((TimeSpan) val).TotalSeconds;

            var converted = Convert.ChangeType(val, typeof (float));
            if (converted != null)
                return (float) converted;
            return 0;
        }
    }
}
