/*
 * Runs a finite state machine on a game object. States come either from code through
 * ConfigureStates(State) or from an XML asset that is parsed on first use and shared by machines
 * with the same Name. Named events follow event transitions, and Update fires timed transitions
 * once the current state has lasted long enough. Every change notifies a sibling Actor component
 * first and then the StateChanged event. The indexer, GetCurrentState and ConfigureStates() build
 * XML states on demand. CallEvent and DirectSetState(string) expect them to exist already.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class StateMachine : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Parsed configs shared across instances by Name; an empty Name skips this cache.
    /// </summary>
    private static readonly Dictionary<string, StateMachineInfo> _stateMachineInfos = new Dictionary<string, StateMachineInfo>();
    public string Name = string.Empty;
    public TextAsset MachineConfig;
    /// <summary>
    /// Time spent in the current state; each change resets it and Update adds to it.
    /// </summary>
    private TimeSpan _autoTriggerDuration = TimeSpan.Zero;
    private State _currentState;
    private State _initialState;
    /// <summary>
    /// Previous state, compared with the base state that a time-out transition may name.
    /// </summary>
    private State _lastState;
    /// <summary>
    /// Set once states are configured, so the XML is not parsed again and machines configured in
    /// code never read it.
    /// </summary>
    private bool _stateInfoResolved;
    private Dictionary<string, State> _States;
    private Actor _correspondingActor;

    #endregion Fields

    #region Constructors
    public StateMachine()
    {

    }
    #endregion Constructors

    #region Events

    public event EventHandler<StateChangedEventArgs> StateChanged;

    #endregion Events

    #region Properties

    /// <summary>
    /// Throws KeyNotFoundException for an unknown name; only XML-configured machines fill the map.
    /// </summary>
    public State this[string stateName]
    {
        get
        {
            this.TryResolveStateMachineInfo();
            return this._States[stateName];
        }
    }

    #endregion Properties

    #region Public Methods

    public void ConfigureStates(State initialState)
    {
        // Marked resolved before setting the state, so later lazy lookups skip the XML.
        this._stateInfoResolved = true;
        this._initialState = initialState;
        this.InternalSetState(initialState);
    }
    public void ConfigureStates()
    {
        this.TryResolveStateMachineInfo();
    }


    public void Reset()
    {
        // Returns to the initial state; nothing happens when already there, because
        // InternalSetState ignores the current state.
        this.InternalSetState(_initialState);
    }


    public void CallEvent(string eventName)
    {

        // Takes the first matching event transition; unknown events leave the state unchanged. A
        // current state must already be set.
        var eventTransition = this._currentState.Transitions.OfType<EventTransition>().FirstOrDefault(transition => transition.EventName == eventName);
        if (eventTransition != null)
            InternalSetState(eventTransition.DestinationState);


    }

    public void DirectSetState(State state)
    {
        this.InternalSetState(state);
    }

    public void DirectSetState(string stateName)
    {
        this.InternalSetState(this._States[stateName]);

    }

    public State GetCurrentState()
    {
        this.TryResolveStateMachineInfo();
        return _currentState;
    }

    /// <summary>
    /// Same lookup as CallEvent, without switching; false when no state is set yet.
    /// </summary>
    public bool IsCallingEventApplicabale(string eventName)
    {
        if (this._currentState == null)
            return false;

        return this._currentState.Transitions.OfType<EventTransition>().Any(transition => transition.EventName == eventName);
    }


    #endregion Public Methods

    #region Others

    protected virtual void OnStateChanged(StateChangedEventArgs e)
    {
        // The Actor is looked up lazily and cached. While none is found, the lookup repeats on
        // each change.
        if (_correspondingActor == null)
            _correspondingActor = GetComponent<Actor>();
        if (_correspondingActor != null)
            _correspondingActor.StateMachineOnStateChanged(this, e);

        if (this.StateChanged != null)
            this.StateChanged(this, e);
    }

    private void Start()
    {
    }

    private void TryResolveStateMachineInfo()
    {
        if (this.MachineConfig != null && !this._stateInfoResolved)
        {
            StateMachineInfo stateMachineInfo;
            // A cache hit reuses the parsed info, but each machine still builds its own State
            // objects.
            if (!string.IsNullOrEmpty(Name) && _stateMachineInfos.ContainsKey(Name))
                stateMachineInfo = _stateMachineInfos[Name];
            else
            {
                var serializer = new XmlSerializer(typeof(StateMachineInfo));
                TextReader reader = new StringReader(this.MachineConfig.text);
                stateMachineInfo = (StateMachineInfo)serializer.Deserialize(reader);
                if (!string.IsNullOrEmpty(Name))
                    _stateMachineInfos[Name] = stateMachineInfo;
            }
            var states = new List<State>();

            // XML transitions refer to states by integer id. Ids must be unique, or Add throws.
            var id_state = new Dictionary<int, State>();
            foreach (var stateInfo in stateMachineInfo.StateInfos)
            {

                states.Add(new State { Name = stateInfo.StateName });
                id_state.Add(stateInfo.Id, states[states.Count - 1]);
            }

            // The second pass wires transitions after all states exist, so a transition may target
            // a state defined later. XML yields only event transitions.
            foreach (var stateInfo in stateMachineInfo.StateInfos)
            {
                var currentState = id_state[stateInfo.Id];
                var newTransitions = new List<Transition>();
                foreach (var transitionnfo in stateInfo.Transitions)
                {
                    var newTransition = new EventTransition { EventName = transitionnfo.EventName, DestinationState = id_state[transitionnfo.DestinationState] };
                    newTransitions.Add(newTransition);
                }
                currentState.Transitions = newTransitions.ToArray();

            }
            // State names must be unique, or ToDictionary throws. First throws when no state
            // matches the initial name.
            _States = states.ToDictionary(state => state.Name);
            this.ConfigureStates(states.First(state => state.Name == stateMachineInfo.InitialStateName));
        }
    }

    private void Update()
    {
        if (this._currentState == null)
            return;
        // A time-out transition applies when it names no base state or its base is the state just
        // left.
        var timeOutTransitions = this._currentState.Transitions.OfType<TimeOutTransition>()
            .Where(transition => transition.BaseState == null || transition.BaseState == this._lastState)
            .ToArray();
        if (timeOutTransitions.Length == 0)
            return;
        foreach (var timeOutTransition in timeOutTransitions)
        {
            // The comparison is strict and uses time counted before this frame. A switch resets
            // the timer to zero, so later entries in this loop fire only for a negative duration.
            if (this._autoTriggerDuration > timeOutTransition.Duration)
                this.InternalSetState(timeOutTransition.DestinationState);
        }

        // Added after the check, so a state entered by time-out starts with this frame's delta
        // already counted.
        this._autoTriggerDuration += TimeSpan.FromSeconds(Time.deltaTime);
    }

    /// <summary>
    /// A switch to the current state is ignored: no event fires and the timer keeps running.
    /// </summary>
    private void InternalSetState(State state)
    {
        if (state == this._currentState)
            return;
        this._autoTriggerDuration = TimeSpan.Zero;
        this._lastState = _currentState;
        this._currentState = state;

        this._autoTriggerDuration = TimeSpan.Zero;
        // Previous is null on the first switch.
        this.OnStateChanged(new StateChangedEventArgs(this._lastState, state));
    }

    #endregion Others
}
