// The library keeps its settings, database and engine in static state: test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
