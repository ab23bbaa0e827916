/*
 * Serializable progress save. GameSavedData maps level ids to per-level entries and keeps a star
 * total. Each entry holds a Finished flag and the stats of a finished run.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GameSavedData
{
    public GameSavedData()
    {
        // The dictionary starts empty, so ContainsKey and Keys work on a brand-new save without
        // null checks.
        GameLevelSavedDatas = new Dictionary<long, GameLevelSavedData>();
    }
    
    public Dictionary<long, GameLevelSavedData> GameLevelSavedDatas { get; set; }
	
    /// <summary>
    /// TotalStars is compared against category StarsNeeded when deciding whether the next level can
    /// be claimed.
    /// </summary>
    public int TotalStars { get; set; }
}

[Serializable]
public class GameLevelSavedData
{
    public GameLevelSavedData()
    {
    }
    
    public bool Finished { get; set; }
    
    public LevelFinishStat LevelFinishStat { get; set; }
}

[Serializable]
public class LevelFinishStat
{
    public LevelFinishStat()
    {
    }
    
    public int ScoreCollected { get; set; }
    
    public int CoinCollected { get; set; }
    
    public float PlayedTime { get; set; }
    
    public float DamageTaken { get; set; }
    
    public int TotalDamageCount { get; set; }
    
    /// <summary>
    /// Stored per level. TotalStars is a separate field and is not summed from these values by this
    /// code.
    /// </summary>
    public int Stars { get; set; }
}
