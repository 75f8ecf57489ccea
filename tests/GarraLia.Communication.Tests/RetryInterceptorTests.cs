using System.Linq;
using Castle.DynamicProxy;
using GarraLia.Communication.Interceptors;
using GarraLia.Communication.OAuth;
using GarraLia.Communication.Protocols;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.OAuth;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Services;
using Unity;
using Xunit;

namespace GarraLia.Communication.Tests
{
    /// <summary>The provider wrapped in the retry interceptor, as the backup and restore processes do.</summary>
    public class RetryInterceptorTests
    {
        private const string Config = "{\"saveSetId\":42}";

        private static IHttpProtocolProvider RetryProxy(LocalServer server, LocalApplicationPref pref)
        {
            var container = Fake.Container(server.Uri, pref);
            container.RegisterType<IOAuthProvider, OAuthServiceProvider>();
            container.RegisterInstance(Fake.Of<IProcessControl>());
            container.RegisterInstance(Fake.Of<IProgressEvent>());
            var interceptor = container.Resolve<RetryInterceptor>();
            return (IHttpProtocolProvider)new ProxyGenerator().CreateInterfaceProxyWithTarget(
                typeof(IHttpProtocolProvider), container.Resolve<HttpProtocolProvider>(), interceptor);
        }

        [Fact]
        public void Unauthorized_RefreshesTokenThenRetries()
        {
            var pref = new LocalApplicationPref { AccessToken = "token-1", RefreshToken = "refresh-1", MaxConnectionRetry = 3 };
            using (var server = new LocalServer(r =>
                r.Path == "/auth/oauth/token" ? (200, "{\"access_token\":\"token-2\",\"refresh_token\":\"refresh-2\",\"expires_in\":60}")
                : r.Headers["Authorization"] == "Bearer token-2" ? (200, Config) : (401, "")))
            {
                var config = RetryProxy(server, pref).GetSaveSetConfig(42);

                Assert.Equal(42, config.SaveSetId);
                Assert.Equal(new[] { "/backup/rest/saveset/42/config", "/auth/oauth/token", "/backup/rest/saveset/42/config" },
                    server.Requests.Select(r => r.Path));
                Assert.Equal("grant_type=refresh_token&refresh_token=refresh-1", server.Requests.ElementAt(1).Text);
                Assert.Equal("token-2", pref.AccessToken);
                Assert.Equal("refresh-2", pref.RefreshToken);
            }
        }

        [Fact]
        public void Unauthorized_RefusedRefreshClearsTokensAndThrows()
        {
            var pref = new LocalApplicationPref { AccessToken = "token-1", RefreshToken = "refresh-1", MaxConnectionRetry = 3 };
            using (var server = new LocalServer(r =>
                r.Path == "/auth/oauth/token" ? (400, "{\"error\":\"invalid_grant\"}") : (401, "")))
            {
                Assert.Throws<AuthenticationException>(() => RetryProxy(server, pref).GetSaveSetConfig(42));

                Assert.Equal(2, server.Requests.Count);
                Assert.Null(pref.AccessToken);
                Assert.Null(pref.RefreshToken);
            }
        }

        [Fact]
        public void Unauthorized_AfterEachRefresh_GivesUpAtTheRetryLimit()
        {
            var pref = new LocalApplicationPref { AccessToken = "token-1", RefreshToken = "refresh-1", MaxConnectionRetry = 3 };
            using (var server = new LocalServer(r =>
                r.Path == "/auth/oauth/token" ? (200, "{\"access_token\":\"token-2\",\"refresh_token\":\"refresh-2\",\"expires_in\":60}") : (401, "")))
            {
                var call = System.Threading.Tasks.Task.Run(() => RetryProxy(server, pref).GetSaveSetConfig(42));

                Assert.True(((System.IAsyncResult)call).AsyncWaitHandle.WaitOne(30000), "the call never gave up");
                Assert.IsType<AuthenticationException>(call.Exception.InnerException);
            }
        }

        [Fact]
        public void ConnectionLost_FirstRetryIsImmediate()
        {
            var calls = 0;
            var pref = new LocalApplicationPref { AccessToken = "token-1", MaxConnectionRetry = 3 };
            using (var server = new LocalServer(r => ++calls == 1 ? (503, "") : (200, Config)))
            {
                Assert.Equal(42, RetryProxy(server, pref).GetSaveSetConfig(42).SaveSetId);
                Assert.Equal(2, server.Requests.Count);
            }
        }
    }
}
