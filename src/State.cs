using System;

/// <summary>
/// A node of a StateMachine.
/// </summary>
public class State
{
    public string Name { get; set; }

    public Transition[] Transitions { get; set; }
}

public abstract class Transition
{
    public State DestinationState { get; set; }
}

/// <summary>
/// Taken when the machine receives the named event.
/// </summary>
public class EventTransition : Transition
{
    public string EventName { get; set; }
}

/// <summary>
/// Taken once the state has lasted longer than Duration; a set BaseState limits it to entries from
/// that state.
/// </summary>
public class TimeOutTransition : Transition
{
    public TimeSpan Duration { get; set; }

    public State BaseState { get; set; }
}

public class StateChangedEventArgs : EventArgs
{
    public StateChangedEventArgs(State oldState, State newState)
    {
        OldState = oldState;
        NewState = newState;
    }

    public State OldState { get; private set; }

    public State NewState { get; private set; }
}
