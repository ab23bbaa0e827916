using System.Collections.Generic;

namespace Task
{
    /// <summary>
    /// Holds the promises captured by one owner; Purge drops them so none of their callbacks runs.
    /// </summary>
    public class PromiseCaptureToken
    {
        private readonly List<BasePromise> _promises = new List<BasePromise>();

        internal void Add(BasePromise promise)
        {
            _promises.Add(promise);
        }

        public void Purge()
        {
            _promises.ForEach(promise => promise.Drop());
            _promises.Clear();
        }
    }
}
