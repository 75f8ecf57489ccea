using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GarraLia.Communication.OAuth;
using GarraLia.Communication.Protocols;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using Newtonsoft.Json;
using Unity;
using Xunit;

namespace GarraLia.Communication.Tests
{
    /// <summary>
    /// Starts the stand-in storage server (stubs/StorageServer) once as a process on a free port with a
    /// temp data folder holding one account, and signs in to it through the project's OAuth provider.
    /// </summary>
    public sealed class StorageServerFixture : IDisposable
    {
        private readonly Process _server;
        private readonly StringBuilder _output = new StringBuilder();
        private readonly string _data = Path.Combine(Path.GetTempPath(), "storageserver-" + Guid.NewGuid().ToString("N"));
        public string Uri { get; }
        public string AccessToken { get; }

        public StorageServerFixture()
        {
            // The server's build folder matches this assembly's (bin/Release or bin/Debug).
            var bin = Path.GetDirectoryName(typeof(StorageServerFixture).Assembly.Location);
            var exe = Path.GetFullPath(Path.Combine(bin, "../../../../stubs/StorageServer/bin", Path.GetFileName(bin), "StorageServer.exe"));
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_data, "accounts", "ws")).FullName, "tester.json"), "{\"password\":\"secret\"}");

            var port = LocalServer.FreePort();
            Uri = $"http://127.0.0.1:{port}";

            var listening = new ManualResetEventSlim();
            _server = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{_data}\"")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                }
            };
            DataReceivedEventHandler keep = (s, e) =>
            {
                lock (_output) _output.AppendLine(e.Data);
                if (e.Data?.Contains("listening") == true) listening.Set();
            };
            _server.OutputDataReceived += keep;
            _server.ErrorDataReceived += keep;
            _server.Start();
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            try
            {
                if (!listening.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("StorageServer did not start: " + exe);
                var oauth = Fake.Container(Uri, new LocalApplicationPref { UserWorkspace = "ws" }).Resolve<OAuthServiceProvider>();
                AccessToken = oauth.GetTokenFromCredentials("tester", "secret").AccessToken;
            }
            catch (Exception e)
            {
                // xunit does not dispose a fixture whose constructor threw.
                Dispose();
                throw new InvalidOperationException(e.Message + Environment.NewLine + Output, e);
            }
        }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public void Dispose()
        {
            try { if (!_server.HasExited) { _server.Kill(); _server.WaitForExit(10000); } } catch (InvalidOperationException) { }
            _server.Dispose();
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }
    }

    public class StorageServerTests : IClassFixture<StorageServerFixture>
    {
        private readonly StorageServerFixture _server;
        public StorageServerTests(StorageServerFixture server) => _server = server;

        private HttpProtocolProvider Provider() =>
            Fake.Container(_server.Uri, new LocalApplicationPref { AccessToken = _server.AccessToken }).Resolve<HttpProtocolProvider>();

        /// <summary>A computer and an active save set on it, as ServiceConfig creates them.</summary>
        private static SaveSetElement NewSaveSet(HttpProtocolProvider provider, string name)
        {
            provider.ComputerId = provider.CreateComputer("PC-" + name, "SERIAL-" + name).Id;
            var saveSet = provider.CreateSaveSet(name, "1.0.0", SaveSetStorageType.Online, SaveSetType.DEFAULT);
            provider.ActivateSaveSet(saveSet.Id, name);
            return saveSet;
        }

        private static StreamReader Json<T>(T dto) => new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dto))));

        [Fact]
        public void CreateComputerAndSaveSet_SaveSetIsListedForTheComputer()
        {
            var provider = Provider();
            var saveSet = NewSaveSet(provider, "Documents");

            Assert.Equal(provider.ComputerId, provider.CheckComputerSerial("SERIAL-Documents").Id);
            var listed = provider.GetSaveSets(true).Single();
            Assert.Equal(saveSet.Id, listed.Id);
            Assert.Equal("Documents", listed.Name);
            Assert.Equal(SaveSetStatus.Active, listed.Status);
            Assert.Equal(SaveSetStorageType.Online, listed.StorageType);
            Assert.Equal(saveSet.Config.HashType, provider.GetSaveSetConfig(saveSet.Id).HashType);
        }

        [Fact]
        public void SendBlocksFrame_BlocksAreReadBackByHash()
        {
            var provider = Provider();
            var saveSetId = NewSaveSet(provider, "Blocks").Id;
            var blocks = new[] { Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray(), Encoding.ASCII.GetBytes("second block") };
            byte[][] hashes;
            using (var md5 = MD5.Create()) hashes = blocks.Select(md5.ComputeHash).ToArray();
            // A frame as the backup builds it: version byte, then hash + Int32 size per block.
            var header = new MemoryStream();
            using (var w = new BinaryWriter(header, Encoding.ASCII, true))
            {
                w.Write((byte)1);
                for (var i = 0; i < blocks.Length; i++) { w.Write(hashes[i]); w.Write(blocks[i].Length); }
            }
            header.Position = 0;

            provider.SendBlocks(null, header, new MemoryStream(blocks[0].Concat(blocks[1]).ToArray()), saveSetId, null);

            var referential = new MemoryStream();
            provider.GetBlockReferential(saveSetId, referential);
            Assert.Equal(hashes[0].Concat(hashes[1]), referential.ToArray());
            // Each asked hash comes back as an Int32 length and the block, in the order asked; 0 for an unknown one.
            var reply = new MemoryStream();
            provider.GetBlocksByHash(null, 0, new[] { hashes[1], new byte[16], hashes[0] }, saveSetId, "job-1", reply, null);
            reply.Position = 0;
            var reader = new BinaryReader(reply);
            var read = Enumerable.Range(0, 3).Select(_ => reader.ReadBytes(reader.ReadInt32())).ToList();
            Assert.Equal(new[] { blocks[1], new byte[0], blocks[0] }, read);
            Assert.Equal(reply.Length, reply.Position);
        }

        [Fact]
        public void EndOfBackup_SnapshotIsListed()
        {
            var provider = Provider();
            var saveSetId = NewSaveSet(provider, "Snapshots").Id;
            var schedule = new ScheduleInfo { TaskId = Guid.NewGuid(), Frequency = TaskFrequency.Daily, CronSchedule = "0 0 12 * * ?" };
            var uuid = Guid.NewGuid().ToString();
            var snapshotHash = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            var blockRef = Enumerable.Repeat((byte)0xAB, 20).ToArray();
            provider.SendBeginBackupReport(saveSetId, schedule.TaskId, uuid, Json(new BeginReport
            {
                UID = uuid, Method = ReportMethod.Manual, Type = ReportType.Backup, ClientDate = DateTime.Now,
                ScheduleFrequency = schedule.Frequency, CronSchedule = schedule.CronSchedule
            }));

            var end = new EndBackupReport
            {
                UID = uuid, Actions = new ReportActionType[0], ClientDate = DateTime.Now, Result = (int)ReportResult.BackupSuccessful, SnapshotFilesCount = 3, SnapshotFilesSize = 1234,
                SnapshotDbVersion = 1, SnapshotHashRaw = snapshotHash, BlockHashRef = blockRef, SequenceHashRef = new byte[0]
            };
            var created = provider.SendSnapshot(saveSetId, schedule.TaskId, uuid, Json(schedule), Json(end),
                new MemoryStream(new byte[] { 1, 2, 3 }), new MemoryStream(new byte[] { 4, 5 }), null);

            var snapshot = provider.GetSnapshotsList(saveSetId).Single();
            Assert.Equal(created.Id, snapshot.Id);
            Assert.Equal(1234, created.SaveSetUncompressedSize);
            Assert.Equal(schedule.TaskId, snapshot.TaskId);
            Assert.Equal(uuid, snapshot.UUID);
            Assert.Equal(snapshotHash, snapshot.Hash);
            Assert.Equal(3, snapshot.FileCount);
            Assert.Equal(blockRef, provider.GetReferentialHashes(saveSetId).BlockHash);
            var report = provider.GetReports(saveSetId).Single();
            Assert.Equal((uuid, schedule.TaskId.ToString(), ReportResult.BackupSuccessful), (report.UUID, report.ScheduleUuid, report.Result));
        }
    }
}
