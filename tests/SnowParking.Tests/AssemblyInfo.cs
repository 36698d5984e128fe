using Xunit;

// The app's services are static (the container, the message bus, the preferences file), so tests
// that run its code in this process run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
