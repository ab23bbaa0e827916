using System;
using System.Collections.Generic;

/// <summary>
/// XML form of a state machine (a StateMachine's MachineConfig): states with numeric ids, each with
/// event transitions to other ids, and the name of the initial state.
/// </summary>
[Serializable]
public class StateMachineInfo
{
    public string InitialStateName;
    public List<StateInfo> StateInfos = new List<StateInfo>();

    [Serializable]
    public class StateInfo
    {
        public int Id;
        public string StateName;
        public List<TransitionInfo> Transitions = new List<TransitionInfo>();
    }

    [Serializable]
    public class TransitionInfo
    {
        public string EventName;
        public int DestinationState;
    }
}
