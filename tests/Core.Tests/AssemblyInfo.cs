using Xunit;

// Mono can crash when an AppDomain is unloaded while other tests' threads run: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
