/*
 * Audio clip entry tied to a boss code; an empty code matches any boss.
 */
using System;
using Audio;

[Serializable]
public class BossAudioData:AudioData
{
    public string BossCode;
}
