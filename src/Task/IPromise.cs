using System;

namespace Task
{
    /// <summary>
    /// Common face of every promise: the value (null when there is none) or the error, untyped.
    /// </summary>
    public interface IPromise
    {
        void Then(Action<object> onResolved, Action<object> onRejected);
    }
}
