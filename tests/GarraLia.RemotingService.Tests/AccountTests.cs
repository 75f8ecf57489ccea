using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using RalteZo.Backup.API;
using RalteZo.Backup.API.Fault;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>Job 1, the account: sign-in, encryption, proxy settings, credentials.</summary>
    [Collection(ServiceCollection.Name)]
    public class AccountTests
    {
        private readonly ServiceFixture _service;

        public AccountTests(ServiceFixture service) => _service = service;

        /// <summary>
        /// The API signs in with the account password only; the passphrase encryption is kept and a
        /// second passphrase refused. A new proxy is tried before it is kept: one on 127.0.0.1 where
        /// nobody listens is refused and the settings stay as they were. (An accepted proxy also turns
        /// the storage traffic to https through it, which the plain-http stand-in server cannot answer,
        /// so the shared service is not given one.) Credentials are kept for their paths without
        /// their password.
        /// </summary>
        [Fact]
        public void The_API_signs_in_keeps_the_encryption_refuses_a_dead_proxy_and_keeps_credentials()
        {
            Assert.Throws<FaultException<InvalidCredentialFault>>(() => _service.Api.Authenticate("default", ServiceFixture.Login, "wrong"));
            _service.Ready();
            Assert.Equal(5000000000L, _service.Api.GetStorageInfo().TotalSize);

            Assert.Equal(EncryptionPolicy.Manual, _service.Api.GetEncryptionPolicy());
            Assert.True(_service.Client.CheckPassPhraseSignature(ServiceFixture.PassPhrase));
            Assert.Throws<FaultException<InvalidCredentialFault>>(() => _service.Api.SetEncryptionPolicy(EncryptionPolicy.Manual, "another"));

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var deadPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Assert.False(_service.Api.SetProxyParameters(new ProxyParameters { UseProxy = true, HostName = "127.0.0.1", TcpPort = deadPort, UserName = "", Password = "", Domain = "" }));
            Assert.False(_service.Api.GetProxyParameters().UseProxy);
            Assert.Throws<FaultException<InvalidProxyParametersFault>>(() => _service.Api.SetProxyParameters(null));

            _service.Api.AddOrUpdateCredential(new Credential { Domain = "HOME", UserName = "backup", Password = "pw", Paths = new[] { "/srv/share" } });
            var stored = _service.Api.GetCredentials().Single(c => c.UserName == "backup");
            Assert.Equal(new[] { "/srv/share" }, stored.Paths);
            Assert.True(string.IsNullOrEmpty(stored.Password));
            _service.Api.RemoveCredential(stored);
            Assert.DoesNotContain(_service.Api.GetCredentials(), c => c.UserName == "backup");
        }
    }
}
