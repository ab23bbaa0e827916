/*
 * Each time-out is an entry in one list. Update advances the Position of every entry by the frame
 * time and resolves its deferred when the Duration is reached or its break condition is true. The
 * token that callers get back is the entry itself, so Rearange, ResolveTimeoutInfo and
 * RemoveTimeOut act on it directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Resolves promises once their span has passed, counted frame by frame in Update. The token of a
/// running time-out is its entry.
/// </summary>
public class TimeOutService : MonoBehaviour, ITimeOutService
{
    private class TimeOutEntry : TimeoutInfo
    {
        /// <summary>
        /// This is checked every frame after the position advances. Returning true resolves the
        /// time-out early.
        /// </summary>
        public Func<bool> BreakCondition;
        public readonly Task.Deferred Deferred = new Task.Deferred();
    }

    private readonly List<TimeOutEntry> _timeOuts = new List<TimeOutEntry>();

    public Task.Promise TimeOut(TimeSpan duration)
    {
        return TimeOut(duration, out _);
    }

    public Task.Promise TimeOut(TimeSpan duration, Func<bool> breakCondition)
    {
        var promise = TimeOut(duration, out var token);
        ((TimeOutEntry)token).BreakCondition = breakCondition;
        return promise;
    }

    public Task.Promise TimeOut(TimeSpan duration, out object token)
    {
        var entry = new TimeOutEntry { Duration = duration };
        _timeOuts.Add(entry);
        token = entry;
        return entry.Deferred.Promise();
    }

    /// <summary>
    /// Restarts the time-out with a new span.
    /// </summary>
    public void Rearange(TimeSpan duration, object token)
    {
        var entry = (TimeOutEntry)token;
        entry.Duration = duration;
        // This resets elapsed time. An entry 2s in, set to 3s, resolves 3s later.
        entry.Position = TimeSpan.Zero;
    }

    public TimeoutInfo ResolveTimeoutInfo(object token)
    {
        // This returns null once the time-out has resolved or been removed.
        return _timeOuts.Contains(token as TimeOutEntry) ? (TimeoutInfo)token : null;
    }

    public void RemoveTimeOut(object token)
    {
        _timeOuts.Remove(token as TimeOutEntry);
    }

    private void Update()
    {
        // The loop walks a copy because resolve callbacks may add or remove time-outs. Entries
        // removed earlier this frame are skipped.
        foreach (var entry in _timeOuts.ToArray())
        {
            if (!_timeOuts.Contains(entry))
                continue;
            entry.Position += TimeSpan.FromSeconds(Time.deltaTime);
            // For example, with a 1s duration and 0.4s frames, the positions are 0.4, 0.8 and 1.2,
            // so the entry resolves on the third frame.
            if (entry.Position >= entry.Duration || (entry.BreakCondition != null && entry.BreakCondition()))
            {
                _timeOuts.Remove(entry);
                entry.Deferred.Resolve();
            }
        }
    }
}
