using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// Api.EngineShutdown() ends the engine API for the whole process, so the tests run one at a time and the
// collection that shuts down ("zz Shutdown") runs last: collections run in the order of their names.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("AlmevexTests.ByCollectionName", "Almevex.Tests")]

namespace AlmevexTests
{
    public class ByCollectionName : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // Ordinal order puts "zz Shutdown" after names beginning with digits, capitals or
            // lower-case letters before "zz", and the order does not depend on culture.
            return testCollections.OrderBy(c => c.DisplayName, System.StringComparer.Ordinal);
        }
    }
}
