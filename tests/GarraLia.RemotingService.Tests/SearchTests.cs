using System.Collections.Concurrent;
using System.Linq;
using GarraLia.RemotingSharedLib;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>Job 6, search of backed-up files by name: with no snapshot it finds nothing and completes.</summary>
    [Collection(ServiceCollection.Name)]
    public class SearchTests
    {
        private readonly ServiceFixture _service;

        public SearchTests(ServiceFixture service)
        {
            _service = service;
            _service.Ready();
        }

        [Fact]
        public void A_search_by_name_completes_without_results_when_nothing_was_backed_up()
        {
            var saveSet = _service.BackedUpSaveSet("Search ");
            var results = new ConcurrentQueue<SearchResultEventArgs>();
            var completes = new ConcurrentQueue<SearchCompleteEventArgs>();
            System.EventHandler<SearchResultEventArgs> onResult = (s, e) => results.Enqueue(e);
            System.EventHandler<SearchCompleteEventArgs> onComplete = (s, e) => completes.Enqueue(e);
            _service.Client.onSearchResult += onResult;
            _service.Client.onSearchComplete += onComplete;
            try
            {
                _service.Client.Search("report", (int)saveSet.Id);
                Assert.True(ServiceFixture.WaitFor(() => completes.Count == 1), "the search did not complete");
                ServiceFixture.AfterOneWayCall();
                _service.Client.Search("report");
                Assert.True(ServiceFixture.WaitFor(() => completes.Count == 2), "the search of all save sets did not complete");
                ServiceFixture.AfterOneWayCall();
                Assert.All(completes, c => Assert.False(c.Interrupted));
                Assert.Empty(results);
            }
            finally
            {
                _service.Client.onSearchResult -= onResult;
                _service.Client.onSearchComplete -= onComplete;
            }
        }
    }
}
