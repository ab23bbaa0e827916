/*
 * Holds a value of type T that a ComplitionDeferred sets through Resolve or fails through Reject;
 * Then casts the stored object back to T, and the one-argument Then ignores a rejection.
 */
using System;

namespace Task
{
    /// <summary>
    /// Resolves with a value of type T, or rejects without a reason.
    /// </summary>
    public class ComplitionPromise<T> : BasePromise
    {
        public void Then(Action<T> onResolved)
        {
            Subscribe(result => onResolved((T)result), null);
        }

        public void Then(Action<T> onResolved, Action onRejected)
        {
            Subscribe(result => onResolved((T)result), error => onRejected());
        }
    }

    public class ComplitionDeferred<T> : BaseDeferred<ComplitionPromise<T>>
    {
        /// <summary>
        /// Only the first Resolve or Reject counts; Settle ignores any later call, and any call
        /// after a purge.
        /// </summary>
        public void Resolve(T value)
        {
            _promise.Settle(true, value);
        }

        public void Reject()
        {
            _promise.Settle(false, null);
        }
    }
}
