using Xunit;

// The app has one UI thread and static state, as on a phone: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
