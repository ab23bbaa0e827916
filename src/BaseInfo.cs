/*
 * Serializable audio settings for a pawn: arrays of audio entries per game event, plus subclasses
 * that tag an entry with a power action name or a weapon name and level.
 */
using System;
using UnityEngine;

[Serializable]
public class PawnAudioInfo
{
    public Audio.AudioData[] Spawn;

    public Audio.AudioData[] Hit;

    public Audio.AudioData[] Attack;

    public Audio.AudioData[] NoneAffectedAttack;

    public Audio.AudioData[] Revive;

    public Audio.AudioData[] Down;

    public Audio.AudioData[] Dying;

    public Audio.AudioData[] Idle;

    public IdleWeaponAudioInfo[] IdleWeapon;

    public PowerActionAudioInfo[] PowerAction;

    public Audio.AudioData[] Picking;
}

[Serializable]
public class PowerActionAudioInfo : Audio.AudioData
{
    public string PowerActionName;
}

[Serializable]
public class IdleWeaponAudioInfo : Audio.AudioData
{
    public string WeaponName;

    /// <summary>
    /// Stays -1 unless serialized data sets another value.
    /// </summary>
    public int LevelIndex = -1;
}
