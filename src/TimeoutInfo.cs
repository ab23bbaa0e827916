using System;

/// <summary>
/// Progress of one running timeout: its length and the time elapsed so far.
/// </summary>
public class TimeoutInfo
{
    public TimeSpan Duration;
    public TimeSpan Position;
}
