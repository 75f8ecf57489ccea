using System.IO;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    [Collection(ServiceCollection.Name)]
    public class ServiceStartTests
    {
        private readonly ServiceFixture _service;

        public ServiceStartTests(ServiceFixture service) => _service = service;

        /// <summary>
        /// The service started by .ci/start-service (mono-service, Mono's registry emulation, the
        /// storage server stand-in on 127.0.0.1) answers the remoting client over IPC: the user signs
        /// in through the browser login the service hands out, and the account's storage quota and its
        /// save-set list come back from the storage server through the service.
        /// </summary>
        [Fact]
        public void The_started_service_signs_the_remoting_client_in_and_lists_the_save_sets()
        {
            Assert.True(_service.SignIn());
            Assert.Contains(_service.DataFolder, _service.ServiceLog);
            Assert.Equal(5000000000L, _service.Client.UserInfo.Storage.MaximumSpace);
            Assert.NotNull(_service.Client.GetSaveSets(false));
        }
    }
}
