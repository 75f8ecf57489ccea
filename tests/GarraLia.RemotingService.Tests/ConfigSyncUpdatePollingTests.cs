using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using GarraLia.RemotingSharedLib.Business.Communication;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>
    /// Job 8: the configuration goes to the server and a newer server copy comes back; the save sets of
    /// this computer are read from the server; the update check; control-station polling.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class ConfigSyncUpdatePollingTests
    {
        private readonly ServiceFixture _service;

        public ConfigSyncUpdatePollingTests(ServiceFixture service)
        {
            _service = service;
            _service.Ready();
        }

        [Fact]
        public void The_configuration_and_save_sets_come_from_the_server_no_update_is_offered_and_polling_does_nothing_outside_pro()
        {
            // Up: creating a save set saves the configuration and sends it; a sync keeps the local copy.
            var saveSet = _service.NewSaveSet("Sync ");
            Assert.True(_service.Client.SynchronizeConfiguration());
            var computer = Directory.GetDirectories(Path.Combine(Path.GetDirectoryName(_service.AccountFile), ServiceFixture.Login, "computers")).Single();
            var configFile = Path.Combine(computer, "config.json");
            var config = JObject.Parse(File.ReadAllText(configFile));
            Assert.Contains(saveSet.Name, config["SaveSetConfigurationList"].ToString());

            // Down: the server holds a newer copy ("S" version) with a file group added there.
            var group = "Server group " + saveSet.Id;
            ((JArray)config["FileGroups"]).Add(new JObject { ["Id"] = group, ["CustomName"] = group, ["Extensions"] = new JArray(".srv") });
            config["Version"] = "S" + (int.Parse(((string)config["Version"]).Substring(1)) + 1);
            File.WriteAllText(configFile, config.ToString());
            File.WriteAllText(Path.Combine(computer, "config.meta.json"), new JObject { ["Version"] = config["Version"], ["schema"] = "18" }.ToString());
            Assert.False(_service.Client.SynchronizeConfiguration());
            Assert.Contains(_service.Client.GetFileGroups(), g => g.Id == group && g.Extensions.Contains(".srv"));

            // A save set made on the server side for this computer is listed from the server.
            var computerId = Path.GetFileName(computer);
            var name = "Made on server " + saveSet.Id;
            var made = Stub(HttpMethod.Put, $"backup-ws/backup/computer/{computerId}/saveset", new JObject { ["name"] = name, ["version"] = "1.0.0", ["storagetype"] = "ONLINE", ["savesettype"] = "DEFAULT" });
            var madeId = (long)made["saveSetId"];
            Assert.Contains(_service.Client.GetSaveSetsForComputer(computerId), s => s.Id == madeId && s.Name == name);
            Stub(HttpMethod.Delete, $"backup-ws/backup/saveset/{madeId}/delete", null);

            // The update server offers nothing.
            var update = _service.Client.CheckForUpdate(out var message);
            Assert.Equal(UpdateLevel.None, update.Level);
            Assert.False(update.NeedReboot);
            Assert.False(string.IsNullOrEmpty(message));

            // Polling now: the workspace is not pro (no workspace file on the server), so the job runs and asks nothing.
            Assert.False(_service.Client.GetSoftwareConfiguration().IsProVersion);
            var logged = Regex.Matches(_service.ServiceLog, "Reschedule polling job scheduler now").Count;
            _service.Client.ForceCSPolling();
            Assert.True(ServiceFixture.WaitFor(() => Regex.Matches(_service.ServiceLog, "Reschedule polling job scheduler now").Count > logged, 5));
            System.Threading.Thread.Sleep(3500);
            Assert.DoesNotContain("/bread/", File.ReadAllText(Path.Combine(_service.Run, "server.log")));
        }

        /// <summary>A call to the stand-in server's own routes, signed in as the test account.</summary>
        private JObject Stub(HttpMethod method, string path, JObject body)
        {
            var uri = Regex.Match(File.ReadAllText(Path.Combine(_service.Run, "server.log")), @"http://127\.0\.0\.1:\d+/").Value;
            using (var http = new HttpClient { BaseAddress = new Uri(uri), Timeout = TimeSpan.FromSeconds(20) })
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = ServiceFixture.Login, ["password"] = ServiceFixture.Password });
                var token = JObject.Parse(http.PostAsync("auth/oauth/token?workspace=default", form).Result.Content.ReadAsStringAsync().Result);
                var request = new HttpRequestMessage(method, path);
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
                if (body != null) request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                var answer = http.SendAsync(request).Result;
                Assert.True(answer.IsSuccessStatusCode, answer.StatusCode + " " + path);
                var text = answer.Content.ReadAsStringAsync().Result;
                return text.StartsWith("{") ? JObject.Parse(text) : null;
            }
        }
    }
}
