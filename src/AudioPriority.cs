/// <summary>
/// Priorities for AudioPlayBackInfo.AudioPriority; Critical plays whatever the actor's restriction.
/// </summary>
public static class AudioPriority
{
    public const int Critical = int.MaxValue;
}
