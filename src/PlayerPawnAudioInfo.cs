/*
 * Serializable clip sets that the player pawn picks from at random for boss, scene, run-away,
 * power-up and power-mode events.
 */
using System;
using Audio;

[Serializable]
public class PlayerPawnAudioInfo
{
    public BossAudioData[] BossEntered;

    public BossAudioData[] BossDied;

    public AudioData[] SceneSwitched;
    public AudioData[] RunAwayStarted;

    public PowerUpAudioData[] PowerUpPicked;
    public AudioData[] PowerModeNotReady;
}
