namespace Task
{
    public static class PromiseHelper
    {
        /// <summary>
        /// Resolves with the promises' values, in order, once all have resolved; rejects at the
        /// first rejection.
        /// </summary>
        public static ComplitionPromise<object[]> ThenAll(IPromise[] promises)
        {
            var deferred = new ComplitionDeferred<object[]>();
            var results = new object[promises.Length];
            var remaining = promises.Length;
            if (remaining == 0)
                deferred.Resolve(results);
            for (var i = 0; i < promises.Length; i++)
            {
                var index = i;
                promises[i].Then(result =>
                {
                    results[index] = result;
                    if (--remaining == 0)
                        deferred.Resolve(results);
                }, error => deferred.Reject());
            }
            return deferred.Promise();
        }
    }
}
