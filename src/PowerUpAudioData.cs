/*
 * Audio clip entry tied to a power-up class name; an empty name matches any.
 */
using System;
using Audio;

[Serializable]
public class PowerUpAudioData:AudioData
{
    public string PowerUpName;
}
