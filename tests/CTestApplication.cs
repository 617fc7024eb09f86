using Xunit;

// The framework keeps static state (asserts, log defaults, culture, the current folder).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
