/*
 * ScriptableObject asset that holds the game's configuration data and reflection-based helpers
 * over its nested configs. Purchasable items are gathered by scanning the public fields of
 * PurchasableItemConfig, and achievements by scanning those of AchivementConfig; both lists are
 * cached. A level-based item owns one id per level, counted up from its base Id, and the lookups
 * and the purchase CSV share that numbering. Initialize fills the caches that
 * GetLevelBasePurchasableItemInfo depends on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Stat;
using UnityEngine;

namespace Info {
    public class ThugInfo : ScriptableObject {
        private AchievementInfo[] _achievements;
        /// <summary>
        /// Maps each level-based item's runtime type to its instance. Only GetPurchasableItemInfos
        /// fills it; it starts empty, so an early lookup throws KeyNotFoundException rather than
        /// hitting a null.
        /// </summary>
        private Dictionary<Type, LevelBasePurchasableItem> _purchasableItemInfoMap = new Dictionary<Type, LevelBasePurchasableItem>();
        private PurchasableItemInfo[] _purchasableItemInfos;
        public float UserRankLevelScoreRatio;
        public CharacterInfo[] PlayableCharacters;
        public AiCharacterInfo[] AiCharacterInfo;
        public AnimationCurve EnemiesSpawn;
        public AnimationCurve BossesSpawn;
        public LocationInfo[] LocationInfos;
        public GameLevelConfig GameLevelConfig;
        public HintInfo[] Hints;
        public PoemInfo[] Poems;
        public DebugInfo Debug;
        public TutorialConfig TutorialConfig;
        public int MaxRemainingSceneCut;
        public PowerUpsConfig PowerUps;
        public AchivementConfig AchivementConfig;
        public PurchasableItemConfig PurchasableItemConfig;
        public float AudioServiceFadeDuration;
        public AnimationCurve AudioFadeOutCurve;
        public DamageHitDisplayInfo DamageHitDisplayInfo;
        public MusicInfo MusicInfo;
        public MenuTouch MenuTouch;
        public Audio.AudioData[] AchievementClaimed;
        public float DeathFlickerDuration;
        public float DeathFlickerSpeed;
        public float PowerUpDestroyFlickerDuration;
        public float PowerUpDestroyFlickerSpeed;
        public int ReviveVideoCount;
        public int ReviveStartCoin;
        public int ReviveCoinCount;
        public int MaxReviveCoinPrice;
        public CoinDropInfo CoinDropInfo;
        public UiHelperConfig UiHelperConfig;
        public Color NewsLinkColor;
        public LevelFinishConfig LevelFinishConfig;
        public float GaurdMaxHealthRatio;
        public EnemyDamageHitInfo EnemyDamageHitInfo;
        public UserRankInfo UserRankInfo;
        public RewardInfo RewardInfo;
        public SkinnerBoxInfo SkinnerBoxInfo;

        /// <summary>
        /// With no AchivementConfig, each call returns a new empty array and nothing is cached, so
        /// a config assigned later still gets picked up. Otherwise the list is built once and
        /// reused.
        /// </summary>
        public AchievementInfo[] Achievements {
            get {
                if (AchivementConfig == null) {
                    return new AchievementInfo[0];
                }
                if (_achievements != null) {
                    return _achievements;
                }
                return _achievements = ResolveAchivements();
            }
        }

        /// <summary>
        /// Gathers the public fields of the config's runtime type that are AchievementInfo or
        /// derived; a null field gives a null entry, and a null config throws.
        /// </summary>
        private AchievementInfo[] ResolveAchivements() {
            return AchivementConfig.GetType().GetFields()
                .Where(info => typeof(AchievementInfo).IsAssignableFrom(info.FieldType))
                .Select(info => (AchievementInfo)info.GetValue(AchivementConfig))
                .ToArray();
        }

        public Dictionary<string, AiCharacterInfo> AiCharacterInfoMap { get; set; }

        /// <summary>
        /// Builds the map only once, and later changes to AiCharacterInfo are not reflected. A Code
        /// that appears twice makes ToDictionary throw.
        /// </summary>
        public void IndexCharacters() {
            if (AiCharacterInfoMap == null) {
                AiCharacterInfoMap = AiCharacterInfo.ToDictionary(info => info.Code);
            }
        }

        /// <summary>
        /// Overwrites Achievements.csv in basePath. It reflects the achievements afresh rather than
        /// using the cache, and skips any achievement that is neither level-based nor
        /// non-level-based.
        /// </summary>
        public void CreateAchivementsCsvFile(string basePath) {
            using (var csvFileStream = File.Create(Path.Combine(basePath, "Achievements.csv"))) {
                using (var streamWriter = new StreamWriter(csvFileStream, Encoding.UTF8)) {
                    streamWriter.WriteLine("id,name,score,coin");
                    foreach (var achievementInfo in ResolveAchivements()) {
                        var info = achievementInfo as LevelBaseAchievementInfo;
                        if (info != null) {
                            var achivementLevelInfos = info.GetAchivementLevelInfos();
                            if (achivementLevelInfos.Length == 0) {
                                continue;
                            }
                            // Ids count up from AchievementId and the level index is appended to
                            // the name, so AchievementId 500 with three levels writes 500 Name_0,
                            // 501 Name_1 and 502 Name_2.
                            for (var i = 0; i < achivementLevelInfos.Length; i++) {
                                streamWriter.WriteLine("{0},{1}_{2},{3},{4}", achievementInfo.AchievementId + i,
                                    achievementInfo.Name, i, achivementLevelInfos[i].Score, achivementLevelInfos[i].Coin);
                            }
                        } else {
                            var noneLevelInfo = achievementInfo as NoneLevelBaseAchievementInfo;
                            if (noneLevelInfo != null) {
                                streamWriter.WriteLine("{0},{1},{2},{3}", achievementInfo.AchievementId,
                                    achievementInfo.Name, noneLevelInfo.Score, noneLevelInfo.Coin);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites PurchaseItem.csv with one row per purchasable id; cat_id, type and
        /// image_bundle_id are written as constants.
        /// </summary>
        public void CreatePurchasableCsvFile(string basePath) {
            using (var csvFileStream = File.Create(Path.Combine(basePath, "PurchaseItem.csv"))) {
                using (var streamWriter = new StreamWriter(csvFileStream, Encoding.UTF8)) {
                    streamWriter.WriteLine("product_id,cat_id,name,type,cost,image_bundle_id,set_id");
                    foreach (var purchasableItemInfo in ResolvePurchasableItemInfos()) {
                        var noneLevel = purchasableItemInfo as NoneLevelBasePurchasableItem;
                        if (noneLevel != null) {
                            streamWriter.WriteLine("{0},1,{1},0,{2},1,{3}", noneLevel.Id, noneLevel.GetName(),
                                noneLevel.Cost, noneLevel.SetId);
                        } else {
                            var levelBaseItem = purchasableItemInfo as LevelBasePurchasableItem;
                            if (levelBaseItem != null) {
                                int counter = 0;
                                foreach (var info in levelBaseItem.GetPurchasableLevelInfos()) {
                                    // Base 1000000 with three levels writes ids 1000000 to
                                    // 1000002, named GetName()_0 to _2, with set_id 0.
                                    streamWriter.WriteLine("{0},1,{1}_{2},0,{3},1,0", levelBaseItem.Id + counter,
                                        levelBaseItem.GetName(), counter, info.Cost);
                                    counter++;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void CreateSetCsvFile(string basePath) {
            using (var csvFileStream = File.Create(Path.Combine(basePath, "Sets.csv"))) {
                using (var streamWriter = new StreamWriter(csvFileStream, Encoding.UTF8)) {
                    streamWriter.WriteLine("set_id,cat_id,name,cost,image_bundle_id");
                    foreach (var info in PurchasableItemConfig.PurchasableSetInfos) {
                        streamWriter.WriteLine("{0},1,{1},{2},1", info.Id, info.Id, info.Cost);
                    }
                }
            }
        }

        /// <summary>
        /// A null PurchasableItemConfig caches an empty list for good and leaves the type map
        /// empty.
        /// </summary>
        public PurchasableItemInfo[] GetPurchasableItemInfos() {
            if (_purchasableItemInfos != null) {
                return _purchasableItemInfos;
            }
            if (PurchasableItemConfig == null) {
                return _purchasableItemInfos = new PurchasableItemInfo[0];
            }
            _purchasableItemInfos = ResolvePurchasableItemInfos();
            // Keys are runtime types, so each level-based item type may appear only once in the
            // config; a second instance of the same type throws.
            _purchasableItemInfoMap = _purchasableItemInfos.OfType<LevelBasePurchasableItem>().ToDictionary(info => info.GetType());
            return _purchasableItemInfos;
        }

        /// <summary>
        /// Non-level items match on their exact Id. A level item matches ids from Id to Id + levels
        /// - 1: with base 2000000 and 3 levels, 2000002 returns level 2's DisplayName, while
        /// 2000003 falls through. If nothing matches, it throws.
        /// </summary>
        public string GetPurchaseItemInfoName(long id) {
            foreach (var purchasableItemInfo in GetPurchasableItemInfos()) {
                var noneLevel = purchasableItemInfo as NoneLevelBasePurchasableItem;
                if (noneLevel != null) {
                    if (noneLevel.Id == id) {
                        return noneLevel.GetName();
                    }
                } else {
                    var level = (LevelBasePurchasableItem) purchasableItemInfo;
                    var levelInfos = level.GetPurchasableLevelInfos();
                    if (level.Id <= id && id - level.Id < levelInfos.Length) {
                        return levelInfos[id - level.Id].DisplayName;
                    }
                }
            }
            throw new Exception("purchasable item not found");
        }

        /// <summary>
        /// Matches ids the same way as GetPurchaseItemInfoName, but returns the ImageBundle.
        /// </summary>
        public AssetPrefabInfo GetPurchaseItemInfoImage(long id) {
            foreach (var purchasableItemInfo in GetPurchasableItemInfos()) {
                var noneLevel = purchasableItemInfo as NoneLevelBasePurchasableItem;
                if (noneLevel != null) {
                    if (noneLevel.Id == id) {
                        return noneLevel.ImageBundle;
                    }
                } else {
                    var level = (LevelBasePurchasableItem)purchasableItemInfo;
                    var levelInfos = level.GetPurchasableLevelInfos();
                    if (level.Id <= id && id - level.Id < levelInfos.Length) {
                        return levelInfos[id - level.Id].ImageBundle;
                    }
                }
            }
            throw new Exception("purchasable item not found");
        }

        /// <summary>
        /// Flattens array fields whose elements derive from PurchasableItemInfo, then appends
        /// single fields of such a type. Only fields of the declared PurchasableItemConfig type are
        /// scanned, and an array field left null throws.
        /// </summary>
        private PurchasableItemInfo[] ResolvePurchasableItemInfos() {
            return typeof(PurchasableItemConfig).GetFields().Where(info => info.FieldType.IsArray && typeof(PurchasableItemInfo).IsAssignableFrom(info.FieldType.GetElementType()))
                .SelectMany(info => ((Array)info.GetValue(PurchasableItemConfig)).Cast<PurchasableItemInfo>())
                .Concat(typeof(PurchasableItemConfig).GetFields().Where(info => typeof(PurchasableItemInfo).IsAssignableFrom(info.FieldType))
                    .Select(info => (PurchasableItemInfo)info.GetValue(PurchasableItemConfig))).ToArray();
        }

        /// <summary>
        /// Call Initialize first; a T that was never registered throws KeyNotFoundException.
        /// </summary>
        public T GetLevelBasePurchasableItemInfo<T>() where T : LevelBasePurchasableItem {
            return (T) _purchasableItemInfoMap[typeof (T)];
        }

        /// <summary>
        /// Throws InvalidOperationException when no set has this id.
        /// </summary>
        public PurchasableSetInfo GetPurchaseSetInfo(long setId) {
            return PurchasableItemConfig.PurchasableSetInfos.First(info => info.Id == setId);
        }

        /// <summary>
        /// Reads Achievements only to run its caching getter.
        /// </summary>
        public void Initialize() {
            GetPurchasableItemInfos();
            var achievementInfos = Achievements;
        }
    }
}
