using Xunit;

// The program is built from singletons; its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
