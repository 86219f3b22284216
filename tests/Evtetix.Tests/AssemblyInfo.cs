using Xunit;

// Mono 6.8's test host now and then crashes while it loads assemblies on several threads at once:
// the test classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
