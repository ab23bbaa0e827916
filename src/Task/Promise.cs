/*
 * These are the untyped promise and the typed value/error promise, with their deferreds. Each Then
 * subscribes through BasePromise, so a callback runs when the promise settles, or at once if it
 * already has.
 */
using System;

namespace Task
{
    public class Promise : BasePromise
    {
        public void Then(Action onResolved)
        {
            Subscribe(result => onResolved(), null);
        }

        public void Then(Action onResolved, Action onRejected)
        {
            // Rejections carry no value here. Deferred.Reject passes null.
            Subscribe(result => onResolved(), error => onRejected());
        }

        public Promise Capture(IPromiseCapture owner)
        {
            // The returned promise mirrors this one but goes silent once the owner's token is
            // purged.
            return CaptureInto(owner, new Promise());
        }
    }

    public class Deferred : BaseDeferred<Promise>
    {
        public void Resolve()
        {
            _promise.Settle(true, null);
        }

        public void Reject()
        {
            // Only the first Resolve or Reject counts. Later calls do nothing.
            _promise.Settle(false, null);
        }
    }

    /// <summary>
    /// Resolves with a value of type T or rejects with an error of type E.
    /// </summary>
    public class Promise<T, E> : BasePromise
    {
        public void Then(Action<T> onResolved)
        {
            // The untyped result is cast back to T.
            Subscribe(result => onResolved((T)result), null);
        }

        public void Then(Action<T> onResolved, Action<E> onRejected)
        {
            Subscribe(result => onResolved((T)result), error => onRejected((E)error));
        }
    }

    public class Deferred<T, E> : BaseDeferred<Promise<T, E>>
    {
        public void Resolve(T value)
        {
            _promise.Settle(true, value);
        }

        public void Reject(E error)
        {
            _promise.Settle(false, error);
        }
    }
}
