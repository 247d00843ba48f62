// The app keeps its state in static singletons and runs one main loop per process, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
