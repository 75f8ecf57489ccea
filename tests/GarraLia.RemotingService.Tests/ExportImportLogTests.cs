using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>
    /// Job 9: export and import of the configuration, and the user logs sent to the server.
    /// ImportExportConfiguration ciphers its file with placeholder key and counter strings, which stay
    /// as written: the counter text is 23 bytes where AES counter mode needs 16, so export and import
    /// both end there, before any file content is written or read.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class ExportImportLogTests
    {
        private readonly ServiceFixture _service;

        public ExportImportLogTests(ServiceFixture service)
        {
            _service = service;
            _service.Ready();
        }

        [Fact]
        public void Export_and_import_end_at_the_placeholder_keys_and_user_actions_and_commands_reach_the_server_logs()
        {
            var exported = Path.Combine(_service.Run, "export.cfg");
            var export = Assert.ThrowsAny<ArgumentException>(() => _service.Client.ExportConfiguration(exported, new List<SaveSetElement>(), true, null));
            Assert.Contains("Counter size must be same as block size (actual: 23", export.Message);
            var import = Assert.ThrowsAny<AggregateException>(() => _service.Client.ImportConfigurationAsync(new MemoryStream(new byte[64]), null).Result);
            Assert.Contains("Counter size must be same as block size (actual: 23", import.InnerException.Message);

            // User actions are kept by the service and sent as a zipped useraction.xml to the history log.
            var mark = Guid.NewGuid().ToString("N");
            var computer = Directory.GetDirectories(Path.Combine(Path.GetDirectoryName(_service.AccountFile), ServiceFixture.Login, "computers")).Single();
            var historyLog = Path.Combine(computer, "historylog.log");
            var sent = File.Exists(historyLog) ? new FileInfo(historyLog).Length : 0;
            _service.Client.AddUserAction($"<Action Type=\"Test\" Mark=\"{mark}\" />");
            _service.Client.SendUserLog();
            var upload = File.ReadAllBytes(historyLog).Skip((int)sent).ToArray();
            using (var zip = new ZipArchive(new MemoryStream(upload)))
            using (var reader = new StreamReader(zip.GetEntry("useraction.xml").Open()))
                Assert.Contains(mark, reader.ReadToEnd());

            // User commands are counted and sent with the next backup (here one ending at the bait check).
            _service.Client.AddUserCommand(new UserCommand { CommandName = "Command" + mark, ScreenName = "Tests" });
            _service.BackedUpSaveSet("Commands ");
            var tracking = Path.Combine(computer, "tracking.log");
            Assert.True(ServiceFixture.WaitFor(() => File.Exists(tracking) && File.ReadAllText(tracking).Contains("Command" + mark), 10));
        }
    }
}
