using System;
using System.Collections.Generic;

namespace Task
{
    /// <summary>
    /// Settles once; callbacks run when it settles, or at once when it already has. A dropped
    /// (purged) promise never runs a callback again.
    /// </summary>
    public abstract class BasePromise : IPromise
    {
        private enum PromiseState { Pending, Resolved, Rejected, Dropped }

        private readonly List<Action> _pending = new List<Action>();
        private PromiseState _state;
        private object _result;

        internal void Settle(bool resolved, object result)
        {
            if (_state != PromiseState.Pending)
                return;
            _state = resolved ? PromiseState.Resolved : PromiseState.Rejected;
            _result = result;
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var callback in pending)
                callback();
        }

        internal void Drop()
        {
            _state = PromiseState.Dropped;
            _pending.Clear();
        }

        protected void Subscribe(Action<object> onResolved, Action<object> onRejected)
        {
            Action run = () =>
            {
                var callback = _state == PromiseState.Resolved ? onResolved : _state == PromiseState.Rejected ? onRejected : null;
                if (callback != null)
                    callback(_result);
            };
            if (_state == PromiseState.Pending)
                _pending.Add(run);
            else
                run();
        }

        /// <summary>
        /// Makes <paramref name="captured"/> follow this promise until the owner's token is purged.
        /// </summary>
        protected T CaptureInto<T>(IPromiseCapture owner, T captured) where T : BasePromise
        {
            owner.PromiseCaptureToken.Add(captured);
            Subscribe(result => captured.Settle(true, result), error => captured.Settle(false, error));
            return captured;
        }

        void IPromise.Then(Action<object> onResolved, Action<object> onRejected)
        {
            Subscribe(onResolved, onRejected);
        }
    }

    /// <summary>
    /// Producer side of a promise: the subclasses settle it.
    /// </summary>
    public abstract class BaseDeferred<P> where P : BasePromise, new()
    {
        protected readonly P _promise = new P();

        public P Promise()
        {
            return _promise;
        }
    }
}
