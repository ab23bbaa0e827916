using Xunit;

// The engine stand-in keeps static state (objects, time, scene): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
