using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using GarraLia.RemotingSharedLib.Remoting;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    public class ServiceStartTests
    {
        private static readonly string Bin = Path.GetDirectoryName(typeof(ServiceStartTests).Assembly.Location);
        private static readonly string Repo = Path.GetFullPath(Path.Combine(Bin, "..", "..", "..", ".."));

        /// <summary>
        /// The service started by .ci/start-service (mono-service, Mono's registry emulation, the
        /// storage server stand-in on 127.0.0.1) answers the remoting client over IPC: the user signs
        /// in through the browser login the service hands out, and the account's storage quota and its (empty)
        /// save-set list come back from the storage server through the service.
        /// Needs the IPC port GarroTiaIpcPort free, i.e. no other instance of the service running.
        /// </summary>
        [Fact]
        public void The_started_service_signs_the_remoting_client_in_and_lists_the_save_sets()
        {
            var run = Path.Combine(Path.GetTempPath(), "garralia-service-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(run, "server", "accounts", "default"));
            File.WriteAllText(Path.Combine(run, "server", "accounts", "default", "tester.json"), "{\"password\":\"secret\",\"storageMax\":5000000000}");
            var port = FreePort();
            var client = new GarraLia.RemotingClient.RemotingClient();
            try
            {
                var start = Run("bash", $".ci/start-service \"{run}\"", new Dictionary<string, string>
                {
                    ["STORAGE_PORT"] = port.ToString(),
                    ["SERVICE_BIN"] = Path.Combine(Repo, "015_GarraLia", "bin", Path.GetFileName(Bin))
                });
                Assert.True(start.ExitCode == 0, start.StandardError.ReadToEnd());
                Assert.Contains(Path.Combine(run, "data"), File.ReadAllText(Path.Combine(run, "data", "GarraLia.RemotingService.log")));

                client.Connect();
                client.GetOAuthLoginUrl(out var loginUrl, out var state);
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["workspace"] = "default", ["username"] = "tester", ["password"] = "secret",
                    ["redirect_uri"] = "com.raltezo.oauth://complete/", ["state"] = state
                });
                using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(20) })
                {
                    var answer = http.PostAsync(new Uri(loginUrl, "/auth/oauth/authorize"), form).Result;
                    client.SetPreferencesOAuthToken(client.GetOAuthTokenFromRedirect(answer.Headers.Location, state));
                }

                Assert.True(client.Authenticate("tester", "", "en"));
                Assert.Equal(5000000000L, client.UserInfo.Storage.MaximumSpace);
                Assert.Empty(client.GetSaveSets(false));
            }
            finally
            {
                try { client.Disconnect(); } catch { }
                Stop(Path.Combine(run, "service.lock"));
                Stop(Path.Combine(run, "server.pid"));
                try { Directory.Delete(run, true); } catch (IOException) { }
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static Process Run(string file, string args, Dictionary<string, string> env)
        {
            var info = new ProcessStartInfo(file, args) { WorkingDirectory = Repo, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (var pair in env) info.EnvironmentVariables[pair.Key] = pair.Value;
            var process = Process.Start(info);
            Assert.True(process.WaitForExit(180000), "the start script did not end");
            return process;
        }

        private static void Stop(string pidFile)
        {
            if (!File.Exists(pidFile)) return;
            try
            {
                var process = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim()));
                Run("kill", process.Id.ToString(), new Dictionary<string, string>());
                if (!process.WaitForExit(20000)) process.Kill();
            }
            catch (ArgumentException)
            {
                // already ended
            }
        }
    }
}
