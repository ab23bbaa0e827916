/*
 * Declares delay promises, optionally cut short by a condition or given a token used to
 * reschedule, inspect or remove them.
 */
using System;

public interface ITimeOutService
{
    Task.Promise TimeOut(TimeSpan duration);

    Task.Promise TimeOut(TimeSpan duration, Func<bool> breakCondition);
    Task.Promise TimeOut(TimeSpan duration, out object token);
    void Rearange(TimeSpan duration, object token);

    TimeoutInfo ResolveTimeoutInfo(object token);

    void RemoveTimeOut(object token);
}
