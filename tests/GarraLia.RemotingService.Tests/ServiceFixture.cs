using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using RalteZo.Backup.API;
using Xunit;

// Both collections start a service on the same IPC port name and API port: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarraLia.RemotingService.Tests
{
    /// <summary>
    /// One service for all tests of the collection: .ci/start-service into a temp folder (mono-service,
    /// Mono's registry emulation, the storage server stand-in on 127.0.0.1, the WCF API opened), one
    /// remoting client connected over IPC and one API channel over basicHttp. The IPC port name and
    /// the API address are fixed, so no two services may run at once.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string Login = "tester", Password = "secret";
        public static readonly string Bin = Path.GetDirectoryName(typeof(ServiceFixture).Assembly.Location);
        public static readonly string Repo = Path.GetFullPath(Path.Combine(Bin, "..", "..", "..", ".."));

        public readonly string Run = Path.Combine(Path.GetTempPath(), "garralia-service-test-" + Guid.NewGuid().ToString("N"));
        public readonly GarraLia.RemotingClient.RemotingClient Client = new GarraLia.RemotingClient.RemotingClient();
        public readonly IBackupService Api;
        public readonly string StartError;
        private readonly ChannelFactory<IBackupService> _factory;
        private readonly object _signIn = new object();
        private bool _signedIn;

        public string AccountFile => Path.Combine(Run, "server", "accounts", "default", Login + ".json");
        public string DataFolder => Path.Combine(Run, "data");

        private readonly AppDomain _serviceDomain;

        public ServiceFixture() : this(false) { }

        /// <summary>With <paramref name="inProcess"/>, the service runs in this process (see InProcessService).</summary>
        protected ServiceFixture(bool inProcess)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(AccountFile));
            File.WriteAllText(AccountFile, "{\"password\":\"" + Password + "\",\"storageMax\":5000000000}");
            var serviceBin = Path.Combine(Repo, "GarraLia.RemotingService", "bin", Path.GetFileName(Bin));
            var start = Exec("bash", $".ci/start-service \"{Run}\"", new Dictionary<string, string>
            {
                ["STORAGE_PORT"] = FreePort().ToString(),
                ["USE_API"] = "1",
                ["SERVICE_BIN"] = serviceBin,
                ["SERVICE"] = inProcess ? "0" : "1"
            });
            if (start.ExitCode != 0) { StartError = start.StandardError.ReadToEnd(); return; }
            if (inProcess) _serviceDomain = InProcessService.StartIn(Run, serviceBin);
            Client.Connect();
            var binding = new BasicHttpBinding { SendTimeout = TimeSpan.FromSeconds(60), MaxReceivedMessageSize = 10000000 };
            _factory = new ChannelFactory<IBackupService>(binding, new EndpointAddress("http://127.0.0.1:8733/GarraLia/API"));
            Api = _factory.CreateChannel();
        }

        /// <summary>Signs the remoting client in once, through the browser login the service hands out.</summary>
        public bool SignIn()
        {
            Assert.True(StartError == null, StartError);
            lock (_signIn)
            {
                if (_signedIn) return true;
                Client.GetOAuthLoginUrl(out var loginUrl, out var state);
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["workspace"] = "default", ["username"] = Login, ["password"] = Password,
                    ["redirect_uri"] = "com.raltezo.oauth://complete/", ["state"] = state
                });
                using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(20) })
                {
                    var answer = http.PostAsync(new Uri(loginUrl, "/auth/oauth/authorize"), form).Result;
                    Client.SetPreferencesOAuthToken(Client.GetOAuthTokenFromRedirect(answer.Headers.Location, state));
                }
                return _signedIn = Client.Authenticate(Login, "", "en");
            }
        }

        public const string PassPhrase = "my pass phrase";
        private bool _ready;

        /// <summary>Both clients signed in and the account's encryption chosen (a passphrase), as a
        /// new installation is before its first save set.</summary>
        public void Ready()
        {
            SignIn();
            lock (_signIn)
            {
                Api.Authenticate("default", Login, Password);
                if (_ready) return;
                if (Api.GetEncryptionPolicy() == EncryptionPolicy.None)
                    Api.SetEncryptionPolicy(EncryptionPolicy.Manual, PassPhrase);
                _ready = true;
            }
        }

        private bool _paid;

        /// <summary>
        /// Sets this test account's subscription in the stand-in server's data (paid for a year, or
        /// none), then signs out and in again, since the service reads the account only at sign-in.
        /// </summary>
        public void Subscription(bool paid)
        {
            Ready();
            lock (_signIn)
            {
                if (_paid == paid) return;
                var account = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(AccountFile));
                if (paid) account["subscriptionEndDate"] = (long)(DateTime.UtcNow.AddYears(1) - new DateTime(1970, 1, 1)).TotalMilliseconds;
                else account.Remove("subscriptionEndDate");
                File.WriteAllText(AccountFile, account.ToString());
                Client.CancelAuthentication();
                _signedIn = _ready = false;
                _paid = paid;
            }
            Ready();
            // Signing out forgets the passphrase; the user gives it again, as the client does after a sign-in.
            Assert.True(Client.CheckPassPhraseSignature(PassPhrase));
            Client.SetUserEncryptionInfo(GarraLia.RemotingSharedLib.Business.UserContent.EncryptionMode.UserPassPhrase, PassPhrase);
        }

        /// <summary>A new save set through the API, with a name of its own.</summary>
        public SaveSet NewSaveSet(string prefix) => Api.CreateSaveSet(prefix + Guid.NewGuid().ToString("N").Substring(0, 6));

        /// <summary>A folder of real files for a save set's selection.</summary>
        public string FilesOf(SaveSet saveSet)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Run, "files", saveSet.Id.ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "report.txt"), "quarterly report " + saveSet.Name);
            File.WriteAllBytes(Path.Combine(folder, "photo.bin"), new byte[70000]);
            return folder;
        }

        /// <summary>
        /// A save set of real files backed up now through the API, with the subscription paid, so
        /// the run goes past the licence check and ends at the bait check; waits for its report.
        /// </summary>
        public SaveSet BackedUpSaveSet(string prefix)
        {
            Subscription(true);
            var saveSet = NewSaveSet(prefix);
            Api.SetBackupSelection(saveSet.Id, new[] { new SelectionItem { Path = FilesOf(saveSet), Type = ItemType.Directory, SelectionState = SelectionState.Selected } });
            Api.Backup(saveSet.Id);
            Assert.True(WaitFor(() => Api.GetLastOperationInfo(saveSet.Id)?.Result == OperationResult.SucceededWithWarning, 40), "the backup did not end");
            return saveSet;
        }

        /// <summary>
        /// Mono's IPC transport (Unix sockets) fails the next call made on the connection while a
        /// one-way call ([OneWay] members of the remoting interfaces) is still being served; the caller
        /// lets it finish first.
        /// </summary>
        public static void AfterOneWayCall() => Thread.Sleep(1000);

        /// <summary>Waits at most <paramref name="seconds"/> for a condition.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (condition()) return true;
                Thread.Sleep(200);
            }
            return condition();
        }

        public string ServiceLog => File.ReadAllText(Path.Combine(DataFolder, "GarraLia.RemotingService.log"));

        public void Dispose()
        {
            try { ((ICommunicationObject)Api)?.Abort(); _factory?.Abort(); } catch { }
            try { Client.Disconnect(); } catch { }
            // A service in this process stops as OnStop does; its domain stays loaded (Mono's unload can
            // wait forever on the threads left in it).
            try { _serviceDomain?.DoCallBack(InProcessService.Stop); }
            finally
            {
                Stop(Path.Combine(Run, "service.lock"));
                Stop(Path.Combine(Run, "server.pid"));
            }
            if (Environment.GetEnvironmentVariable("KEEP_SERVICE_RUN") == null)
                try { Directory.Delete(Run, true); } catch (IOException) { }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static Process Exec(string file, string args, Dictionary<string, string> env)
        {
            var info = new ProcessStartInfo(file, args) { WorkingDirectory = Repo, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (var pair in env) info.EnvironmentVariables[pair.Key] = pair.Value;
            var process = Process.Start(info);
            if (!process.WaitForExit(180000)) throw new TimeoutException("the start script did not end");
            return process;
        }

        private static void Stop(string pidFile)
        {
            if (!File.Exists(pidFile)) return;
            try
            {
                var process = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim()));
                Exec("kill", process.Id.ToString(), new Dictionary<string, string>());
                if (!process.WaitForExit(20000)) process.Kill();
            }
            catch (ArgumentException)
            {
                // already ended
            }
        }
    }

    [CollectionDefinition(Name)]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
        public const string Name = "started service";
    }

    /// <summary>The service started in the test's process, where the test stands in for the bait check.</summary>
    public class InProcessServiceFixture : ServiceFixture
    {
        public InProcessServiceFixture() : base(true) { }
    }

    [CollectionDefinition(Name)]
    public class InProcessServiceCollection : ICollectionFixture<InProcessServiceFixture>
    {
        public const string Name = "service in the test process";
    }
}
