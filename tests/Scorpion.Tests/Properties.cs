// Compiles and device sessions share working folders and static state: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
