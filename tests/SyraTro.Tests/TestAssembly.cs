using Xunit;

// The parts keep static state (the logger, the data server's catalogue): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
