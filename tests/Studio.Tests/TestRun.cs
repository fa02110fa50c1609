using Xunit;

// The program keeps its state in singletons (Preferences, BelleMex, the managers), as in the
// engine: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
