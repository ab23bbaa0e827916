/*
 * ErrorPromise ignores the resolved value, and its rejections carry an E. ErrorDeferred settles
 * it.
 */
using System;

namespace Task
{
    /// <summary>
    /// Resolves without a value, or rejects with an error of type E.
    /// </summary>
    public class ErrorPromise<E> : BasePromise
    {
        public void Then(Action onResolved)
        {
            // With no rejection callback, a rejection runs nothing.
            Subscribe(result => onResolved(), null);
        }

        public void Then(Action onResolved, Action<E> onRejected)
        {
            Subscribe(result => onResolved(), error => onRejected((E)error));
        }

        public ErrorPromise<E> Capture(IPromiseCapture owner)
        {
            // The new promise follows this one until the owner's token is purged.
            return CaptureInto(owner, new ErrorPromise<E>());
        }
    }

    public class ErrorDeferred<E> : BaseDeferred<ErrorPromise<E>>
    {
        public void Resolve()
        {
            _promise.Settle(true, null);
        }

        public void Reject(E error)
        {
            _promise.Settle(false, error);
        }
    }
}
