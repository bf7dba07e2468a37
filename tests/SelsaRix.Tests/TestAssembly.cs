using Xunit;

// Several parts of the program keep static state (the log, the uploader queue), so tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
