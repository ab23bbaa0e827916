using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base of every gameplay object. Subclasses forward Start to BeginPlay, Update to InternalTick and
/// OnDestroy to EndPlay. InternalTick runs due timers, then Tick; while paused neither runs.
/// </summary>
public abstract class Actor : MonoBehaviour
{
    private readonly List<FrameCallback> _frameCallbacks = new List<FrameCallback>();
    private readonly PseudoRandom _pseudoRandom = new PseudoRandom();
    private GameInfo _gameInfo;
    private LevelInfo _levelInfo;

    public static bool Paused { get; private set; }

    public GameInfo GameInfo
    {
        get
        {
            if (_gameInfo == null)
            {
                _gameInfo = FindObjectOfType<GameInfo>();
            }
            return _gameInfo;
        }
    }

    public LevelInfo LevelInfo
    {
        get
        {
            if (_levelInfo == null)
            {
                _levelInfo = FindObjectOfType<LevelInfo>();
            }
            return _levelInfo;
        }
    }

    public SceneCutSpawner SceneCutSpawner
    {
        get { return LevelInfo.SceneCutSpawner; }
    }

    /// <summary>
    /// Added by the audio service on the first sound this actor plays.
    /// </summary>
    public AudioSource AudioSource { get; set; }

    public bool IsDialogPlaying { get; set; }

    /// <summary>
    /// Sounds with a lower priority than this are not played on this actor.
    /// </summary>
    public int AudioRestrictioPriority { get; set; }

    public float ZOffset { get; set; }

    /// <summary>
    /// World bounds of all renderers on this object and its active children.
    /// </summary>
    public Bounds Bounds3D
    {
        get
        {
            var bounds = GetComponentsInChildren<Renderer>().Select(renderer => renderer.bounds).ToArray();
            if (bounds.Length == 0)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            var min = new Vector3(bounds.Min(b => b.min.x), bounds.Min(b => b.min.y), bounds.Min(b => b.min.z));
            var max = new Vector3(bounds.Max(b => b.max.x), bounds.Max(b => b.max.y), bounds.Max(b => b.max.z));
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public IList<StateMachine> StateMachines
    {
        get { return GetComponents<StateMachine>(); }
    }

    public static void Pause()
    {
        Paused = true;
    }

    public static void Resume()
    {
        Paused = false;
    }

    /// <summary>
    /// Draws without repeats through a per-actor PseudoRandom, so each array keeps its own pool.
    /// </summary>
    public T Random<T>(T[] array)
    {
        return _pseudoRandom.Random(array);
    }

    public virtual void ApplyDamage(DamageInfo damageInfo)
    {
    }

    public State GetCurrentState()
    {
        return StateMachines[0].GetCurrentState();
    }

    public State GetCurrentState(string machineName)
    {
        return StateMachines.First(machine => machine.Name == machineName).GetCurrentState();
    }

    public void DirectSetState(State state)
    {
        StateMachines[0].DirectSetState(state);
    }

    public void DirectSetState(string stateName)
    {
        StateMachines[0].DirectSetState(stateName);
    }

    public bool IsCallingEventApplicabale(string eventName)
    {
        return StateMachines.Any(machine => machine.IsCallingEventApplicabale(eventName));
    }

    /// <summary>
    /// Sent to every machine of this object that has a transition for the event.
    /// </summary>
    public void CallStateEvent(string eventName)
    {
        foreach (var machine in StateMachines.Where(machine => machine.IsCallingEventApplicabale(eventName)))
        {
            machine.CallEvent(eventName);
        }
    }

    public void StateMachineOnStateChanged(StateMachine stateMachine, StateChangedEventArgs e)
    {
        StateChanged(e.OldState, e.NewState, stateMachine);
    }

    protected virtual void StateChanged(State oldState, State newState, StateMachine stateMachine)
    {
    }

    protected virtual void BeginPlay()
    {
    }

    protected virtual void Tick()
    {
    }

    protected virtual void EndPlay()
    {
    }

    protected void InternalTick()
    {
        if (Paused)
        {
            return;
        }
        var deltaTime = TimeSpan.FromSeconds(Time.deltaTime);
        // Callbacks added during this pass first run on the next frame; removed ones are skipped.
        foreach (var callback in _frameCallbacks.ToArray())
        {
            if (!_frameCallbacks.Contains(callback))
            {
                continue;
            }
            callback.Elapsed += deltaTime;
            if (callback.Callback(callback.Elapsed))
            {
                _frameCallbacks.Remove(callback);
            }
        }
        Tick();
    }

    /// <summary>
    /// Calls the callback each frame with the time elapsed since it was added, until it returns
    /// true. The returned token can be passed to RemoveTimer.
    /// </summary>
    protected object EveryFrame(Func<TimeSpan, bool> callback)
    {
        var frameCallback = new FrameCallback { Callback = callback };
        _frameCallbacks.Add(frameCallback);
        return frameCallback;
    }

    /// <summary>
    /// Calls the action each frame until RemoveTimer is given the returned token.
    /// </summary>
    protected object EveryFrame(Action action)
    {
        return EveryFrame(elapsed =>
        {
            action();
            return false;
        });
    }

    /// <summary>
    /// Runs the action every interval (at most once a frame), or only once when once is true.
    /// </summary>
    protected object SetTimer(TimeSpan interval, Action action, bool once = false)
    {
        var next = interval;
        return EveryFrame(elapsed =>
        {
            if (elapsed < next)
            {
                return false;
            }
            next += interval;
            action();
            return once;
        });
    }

    protected void InvokeLater(Action action)
    {
        SetTimer(TimeSpan.Zero, action, true);
    }

    /// <summary>
    /// Accepts null and tokens that have already run out.
    /// </summary>
    protected void RemoveTimer(object token)
    {
        _frameCallbacks.Remove(token as FrameCallback);
    }

    private class FrameCallback
    {
        public TimeSpan Elapsed { get; set; }

        public Func<TimeSpan, bool> Callback { get; set; }
    }
}
