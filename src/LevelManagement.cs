/*
 * Holds per-run level state in a lazily created singleton that survives scene loads, and
 * identifies a level by its GameLevelId alone.
 */
using System;
using UnityEngine;

public class LevelStartupInfo : MonoBehaviour
{
    private static LevelStartupInfo _levelStartupInfo;
    /// <summary>
    /// The first access creates a DontDestroyOnLoad GameObject carrying the component, so one
    /// instance is shared across scenes, and later accesses return it.
    /// </summary>
    public static LevelStartupInfo Instance
    {
        get
        {
            if (_levelStartupInfo == null)
            {
                var levelStartupInfoObject = new GameObject("LevelStartupInfo");
                DontDestroyOnLoad(levelStartupInfoObject);
                _levelStartupInfo = levelStartupInfoObject.AddComponent<LevelStartupInfo>();
            }
            return _levelStartupInfo;
        }
    }

    public LevelStartupInfo()
    {
        LevelData = new LevelData();
    }

    public string PlayerCharacterCode { get; set; }
    public float GaurdRatio { get; set; }
    public LevelData LevelData { get; set; }
    public LevelFinishStat LevelFinishStat { get; set; }
}

[Serializable]
public class LevelData
{   
    public int GameLevelId { get; set; }

    /// <summary>
    /// Equality and hash both use only GameLevelId, so two LevelData with the same id compare equal
    /// and hash alike.
    /// </summary>
    protected bool Equals(LevelData other)
    {
        return GameLevelId == other.GameLevelId;
    }

    public override int GetHashCode()
    {
        return GameLevelId;
    }

    public override bool Equals(object obj)
    {
        return obj is LevelData && Equals((LevelData)obj);
    }

    public override string ToString()
    {
        return string.Format("{0}", GameLevelId);
    }
}
