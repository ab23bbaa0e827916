/*
 * Exercises the promise types: Deferred and its value, error and value-with-error forms, capture
 * tokens that drop subscribers, and PromiseHelper.ThenAll, which joins several promises into one.
 */
using System.Collections.Generic;
using Task;
using Xunit;

public class PromiseTests
{
    /// <summary>
    /// Owner stands in for any object that holds a PromiseCaptureToken, which Capture ties
    /// callbacks to.
    /// </summary>
    private class Owner : IPromiseCapture
    {
        private readonly PromiseCaptureToken _token = new PromiseCaptureToken();
        public PromiseCaptureToken PromiseCaptureToken { get { return _token; } }
    }

    [Fact]
    public void SettlesOnceAndLateSubscriberRunsAtOnce()
    {
        var log = new List<string>();
        var deferred = new Deferred();
        deferred.Promise().Then(() => log.Add("ok"), () => log.Add("fail"));
        Assert.Empty(log);
        // Only the first settlement counts. The later Reject and Resolve are ignored, and a
        // subscriber added after settling runs at once with the settled outcome.
        deferred.Resolve();
        deferred.Reject();
        deferred.Resolve();
        deferred.Promise().Then(() => log.Add("late"), () => log.Add("late fail"));
        Assert.Equal(new[] { "ok", "late" }, log);
    }

    [Fact]
    public void ValueAndErrorReachTheirCallbacks()
    {
        var log = new List<string>();
        var value = new ComplitionDeferred<int>();
        // The value is resolved before anyone subscribes, yet the callback still receives 7.
        value.Resolve(7);
        value.Promise().Then(v => log.Add("value " + v), () => log.Add("value fail"));
        var error = new ErrorDeferred<string>();
        error.Promise().Then(() => log.Add("ok"), e => log.Add("error " + e));
        error.Reject("timeout");
        // The second rejection is ignored, so only "timeout" reaches the log.
        error.Reject("again");
        var both = new Deferred<int, string>();
        both.Promise().Then(v => log.Add("both " + v), e => log.Add("both error " + e));
        both.Reject("401");
        Assert.Equal(new[] { "value 7", "error timeout", "both error 401" }, log);
    }

    [Fact]
    public void PurgeDropsCapturedCallbacksOnly()
    {
        var log = new List<string>();
        var owner = new Owner();
        var deferred = new ErrorDeferred<int>();
        deferred.Promise().Capture(owner).Then(() => log.Add("captured"), e => log.Add("captured fail"));
        deferred.Promise().Then(() => log.Add("plain"));
        // Purging before resolution removes the captured callbacks but not the plain one, and the
        // same token can capture again afterwards.
        owner.PromiseCaptureToken.Purge();
        deferred.Resolve();
        var next = new Deferred();
        next.Promise().Capture(owner).Then(() => log.Add("after purge"));
        next.Resolve();
        Assert.Equal(new[] { "plain", "after purge" }, log);
    }

    [Fact]
    public void ThenAllWaitsForEveryPromise()
    {
        var first = new Deferred();
        var second = new Deferred();
        object[] results = null;
        PromiseHelper.ThenAll(new IPromise[] { first.Promise(), second.Promise() }).Then(r => results = r);
        first.Resolve();
        // ThenAll stays pending until every promise resolves, then hands over one result per
        // promise.
        Assert.Null(results);
        second.Resolve();
        Assert.Equal(2, results.Length);
    }

    [Fact]
    public void ThenAllRejectsWhenOneRejects()
    {
        var failed = false;
        var deferred = new Deferred();
        // The rejection of one promise rejects the whole join, even though the other promise never
        // settles.
        PromiseHelper.ThenAll(new IPromise[] { new Deferred().Promise(), deferred.Promise() }).Then(r => { }, () => failed = true);
        deferred.Reject();
        Assert.True(failed);
    }
}
