/// <summary>
/// Phases of BaseAiController: idle, waiting out a delay, moving to a point, waiting to attack.
/// </summary>
public enum BaseAiStates
{
    Dummy,
    Delay,
    Movement,
    Wait
}
