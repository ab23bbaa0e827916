/*
 * Serializable level tree: GameLevelConfig holds categories, each with its levels and a
 * StarsNeeded count, and each GameLevelInfo carries its icon, name, id, location data and StarInfo
 * entries of damage count and played time.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Info
{
    [System.Serializable]
    public class GameLevelInfo 
    {
        public AssetPrefabInfo Icon;
        public LevelOverideType LevelOverideType;
        public int EndlessSceneStartIndex;
        public string Name;
        public int Id;
        public LocationInfo LocationInfo;
        public StarInfo[] StarInfos;

        public GameLevelInfo()
        {
        }
    }

    [System.Serializable]
    public class GameLevelCategory
    {
        public string Name;
        public AssetPrefabInfo LevelIcon;
        public Info.GameLevelInfo[] GameLevelInfos;
        public int StarsNeeded;
    }

    [System.Serializable]
    public class GameLevelConfig
    {
        public Info.GameLevelCategory[] GameLevelCategories;
    }

    [System.Serializable]
    public class StarInfo
    {
        public int DamageCount;
        public float TotalPlayedTime;
    }
}
