using Xunit;

// The program shares one database connection (DBConn), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
