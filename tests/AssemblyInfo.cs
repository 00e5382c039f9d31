using Xunit;

// The engine stand-in is one static world, and the tablet port is fixed by the code: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
