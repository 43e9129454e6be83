using Xunit;

// The windows and the Grasshopper stand-in keep static state (Instances, the editor), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
