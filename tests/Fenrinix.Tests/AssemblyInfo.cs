// GDI+ under Mono does not bear the test classes drawing at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
