/*
 * Serializable local preferences: per-category volumes, gamma and a vibration flag. New instances
 * start at full volume for game sound and music, with gamma 0.5 and vibration off.
 */
#region using

using Audio;
using System;
using System.Collections.Generic;

#endregion

[Serializable]
public class SettingInfo
{
    #region Constructors

    public SettingInfo()
    {
        Volumes = new Dictionary<AudioCategory, float> { { AudioCategory.GameSound, 1 }, { AudioCategory.Music, 1 } };
        Gamma = 0.5f;
        VibrationValue = false;
    }

    #endregion Constructors

    #region Properties

    public Dictionary<AudioCategory, float> Volumes { get; set; }

    public float Gamma { get; set; }

    public bool VibrationValue { get; set; }

    #endregion Properties
}
