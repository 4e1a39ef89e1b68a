using Xunit;

// The stand-in printers listen on fixed ports and the discovery watchers are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
