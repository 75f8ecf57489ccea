/*
 * Implements the same provider contract over a local folder tree instead of a server. The
 * constructor derives snapshot, report, content, sequence and log subfolders and a data.bin file
 * from the given path, can wipe and recreate that tree, then loads or defaults the bookkeeping in
 * BackupData. Reports and logs are written as local files, and an error report also marks its UUID
 * in BackupData and saves data.bin. Referentials are read through ContentFinder in batches of
 * 1000. Sequence lookups use a hash repository built in the temp folder on first use;
 * FinalizeOperation or Dispose disposes it and deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GarroTia.DataAccess.Blocks;
using GarroTia.IOSystem.FileSystem;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.Communication.Protocols
{
    public abstract class DisconnectedCommProvider : ICommProvider
    {
        protected readonly SaveSetElement SavesetElement;
        protected readonly IFileSystem Filesystem;
        protected readonly IUnityContainer MainContainer;
        protected readonly string SaveSetPath;
        protected readonly string SnapshotPath;
        protected readonly string ReportPath;
        protected readonly string LogPath;
        protected readonly string BlockPath;
        protected readonly string SequencePath;
        /// <summary>
        /// The frame format version from the saveset config; it is used as the header version when
        /// reading block content, while sequence content is always read with version 1.
        /// </summary>
        protected readonly byte CipherVersion;
        private readonly string _dataFileName;
        private readonly string _sequenceRepoPath;
        /// <summary>
        /// Created by the first GetSequencesByHash call and reused until FinalizeOperation clears
        /// it.
        /// </summary>
        private HashDataRepository _sequenceRepo;
        protected ILog Logger;

        protected DisconnectedCommProvider(SaveSetElement savesetElement, IUnityContainer container, string path,
            bool createLocalFolder)
        {
            Logger = LogManager.GetLogger("DisconnectedCommProvider");
            MainContainer = container;
            Filesystem = MainContainer.Resolve<IFileSystem>();
            SavesetElement = savesetElement;
            CipherVersion = savesetElement.Config.FrameFormatVersion;
            SaveSetPath = path;
            // Paths are joined with backslashes, not through Filesystem.Path.Combine.
            SnapshotPath = $@"{SaveSetPath}\{"snapshot"}";
            ReportPath = $@"{SaveSetPath}\{"report"}";
            BlockPath = $@"{SaveSetPath}\{"content"}";
            SequencePath = $@"{SaveSetPath}\{"sequence"}";
            LogPath = $@"{SaveSetPath}\{"log"}";
            _dataFileName = $@"{SaveSetPath}\{"data.bin"}";
            // The sequence repository lives in the shared temp folder rather than inside the
            // saveset folder.
            _sequenceRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "sequence");
            // Passing true deletes any existing saveset folder and its contents before recreating
            // it.
            if (createLocalFolder)
            {
                CreateLocalFolder();
            }
            // Runs after any folder creation; on a freshly created tree there is no data.bin to
            // read, so the defaults in LoadData apply.
            LoadData();
        }

        internal DisconnectedBackupData BackupData { get; private set; }

        public virtual void FinalizeOperation()
        {
            // Repeated calls do nothing once the repository has been released, so Dispose after an
            // explicit FinalizeOperation is harmless.
            if (_sequenceRepo != null)
            {
                _sequenceRepo.Dispose();
                _sequenceRepo = null;
                if (Filesystem.Directory.Exists(false, _sequenceRepoPath))
                    Filesystem.Directory.Delete(_sequenceRepoPath, true, true);
            }
        }

        public virtual void Dispose()
        {
            FinalizeOperation();
        }

        #region ICommProvider Members

        public string Name
        {
            get { return SavesetElement.Name; }
        }

        public string UUID { get; set; }

        public virtual void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime)
        {
            // Any report type other than Restore is labelled Backup.
            string strReportType = reportType == ReportType.Restore ? "Restore" : "Backup";
            // Example: UUID "abc" with a Restore report gives report\abc_Restore_BeginReport; UUID
            // must be set before calling.
            string filename1BeginReport = $@"{ReportPath}\{UUID}_{strReportType}_BeginReport";

            try
            {
                // begintime is treated as a tick count for the DateTime.
                BeginReport report = new BeginReport
                {
                    UID = UUID,
                    Method = reportMethod,
                    Type = reportType,
                    ClientDate = new DateTime(begintime)
                };

                using (Stream file = Filesystem.File.Create(filename1BeginReport))
                {
                    using (StreamWriter streamWriter = new StreamWriter(file))
                    {
                        string json = JsonConvert.SerializeObject(report);
                        streamWriter.Write(json);
                    }
                }
            }
            catch (Exception)
            {
                // A partly written file is removed before the exception is rethrown, so no
                // incomplete begin report is left behind.
                Logger.Error($"Cannot save {strReportType} BeginReport for {UUID} on saveset id {SavesetElement.Id}");
                if (Filesystem.File.Exists(false, filename1BeginReport))
                    Filesystem.File.Delete(filename1BeginReport);

                throw;
            }
        }

        public virtual void SendErrorReport(ReportInfo reportInfo, Stream reportStream)
        {
            string strReportType = reportInfo.Type == ReportType.Restore ? "Restore" : "Backup";
            string filename3ErrorReport = $@"{ReportPath}\{UUID}_{strReportType}_ErrorReport";
            string filename4DetailReport = $@"{ReportPath}\{UUID}_{strReportType}_ErrorReportDetail";
            try
            {
                EndReport report = new EndReport
                {
                    UID = UUID,
                    Actions = reportInfo.GetEndReportActions().ToArray(),
                    ClientDate = new DateTime(reportInfo.EndTime),
                    Result = (int) reportInfo.Result
                };

                using (Stream file = Filesystem.File.Create(filename3ErrorReport))
                {
                    using (StreamWriter streamWriter = new StreamWriter(file))
                    {
                        string json = JsonConvert.SerializeObject(report);
                        streamWriter.Write(json);
                    }
                }

                // CopyTo starts at the stream's current position, and unlike SendLog there is no
                // rewind here.
                using (Stream file = Filesystem.File.Create(filename4DetailReport))
                {
                    reportStream.CopyTo(file);
                }
            }
            catch (Exception)
            {
                Logger.Error($"Cannot save ErrorReport for {UUID} on saveset id {SavesetElement.Id}");
                if (Filesystem.File.Exists(false, filename3ErrorReport))
                    Filesystem.File.Delete(filename3ErrorReport);
                throw;
            }
            // Reached only after both files were written. The indexer requires that UUID to
            // already have an entry in BackupData.UUIDs, and the flag is persisted right away
            // through SaveData.
            BackupData.UUIDs[UUID].HasErrorReport = true;
            SaveData();
        }

        public virtual void SendLog(Stream logStream)
        {
            // The file is named after the current time to the second, for example
            // log\20240101120000.zip.
            string filebuff = $@"{LogPath}\{TimeService.Now:yyyyMMddHHmmss}.zip";
            try
            {
                using (Stream file = Filesystem.File.Create(filebuff))
                {
                    // The stream is rewound so the whole log is copied whatever its current
                    // position; this requires a seekable stream.
                    logStream.Seek(0, SeekOrigin.Begin);
                    logStream.CopyTo(file, 32768);
                }
            }
            catch (Exception)
            {
                Logger.Error($"Cannot save Log saveset id {SavesetElement.Id}");
                if (Filesystem.File.Exists(false, filebuff))
                    Filesystem.File.Delete(filebuff);
                throw;
            }
        }

        /// <summary>
        /// Deliberately does nothing when there is no server.
        /// </summary>
        public virtual void UpdateComputer(string computerId, string computerName, string computerAddress)
        {
        }

        public virtual ComputerElement CheckComputerSerial(string serial)
        {
            // The serial is not used; the computer comes from the registered remoting config, or
            // null if it resolves to null.
            return MainContainer.Resolve<IRemotingConfig>()?.GetComputer();
        }

        public virtual BackupConfig GetSaveSetConfig(out SaveSetStatus saveSetStatus)
        {
            // Taken from the element given at construction, so the values never change during the
            // provider's life.
            saveSetStatus = SavesetElement.Status;
            return SavesetElement.Config;
        }

        public IEnumerable<IEnumerable<byte[]>> GetBlockReferential(int hashLength)
        {
            foreach (IEnumerable<byte[]> byteArray in GetReferential(hashLength, BlockPath, CipherVersion))
                yield return byteArray;
        }

        public ReferentialHashes GetReferentialHashes()
        {
            // If no data.bin was loaded, both hashes are OoConstants.HashRefNotInit.
            return new ReferentialHashes()
            {
                BlockHash = BackupData.BlockReferentialHash,
                SequenceHash = BackupData.SequenceReferentialHash
            };
        }

        public IEnumerable<IEnumerable<byte[]>> GetSequenceReferential(int hashLength)
        {
            // Sequence content is read with header version 1, not CipherVersion.
            foreach (IEnumerable<byte[]> byteArray in GetReferential(hashLength, SequencePath, 1))
                yield return byteArray;
        }

        public bool IsDisconnected { get { return true; } }

        /// <summary>
        ///     Get the client snapshot on the server from the specified saveset id and the snapshot id,
        ///     and write the file to a defined path.
        /// </summary>
        /// <param name="snapshotId"></param>
        /// <param name="snapshotFilename"></param>
        public virtual void GetSnapshot(long snapshotId, string snapshotFilename)
        {
            // An id of 0 means the newest snapshot in the list; otherwise the last entry with that
            // id is used.
            SnapshotElement snapshot = snapshotId == 0
                ? BackupData.SnapShots.LastOrDefault()
                : BackupData.SnapShots.LastOrDefault(p => p.Id == snapshotId);

            if (snapshot != null)
            {
                try
                {
                    // FileMode.Create replaces any existing file at the destination.
                    using (Stream snapshotStream = Filesystem.File.Open(snapshotFilename, FileMode.Create, FileAccess.ReadWrite))
                    {
                        string snapshotDataFile = $@"{SnapshotPath}\{snapshot.Id}";
                        using (ZipArchive zip = new ZipArchive(Filesystem.File.OpenRead(false, snapshotDataFile), ZipArchiveMode.Read))
                        {
                            // The snapshot is stored as a zip archive, and every entry is appended
                            // to the output in archive order.
                            foreach (ZipArchiveEntry entry in zip.Entries)
                            {
                                using (Stream dataStream = entry.Open())
                                    dataStream.CopyTo(snapshotStream, 2048);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"Error getting last snapshot for saveset id {SavesetElement.Id}", e);
                    throw;
                }
            }
            else
            {
                // Raised both when the list is empty and when no snapshot has the requested id.
                throw new DataBaseException($"No snapshots exist for Saveset Id {SavesetElement.Id}");
            }
        }

        public virtual bool CheckForCriticalUpdate()
        {
            return false;
        }

        public virtual void SynchronizeConfiguration() { }

        #endregion

        #region Utilities methods

        /// <summary>
        /// Throws before touching the disk if the path is empty.
        /// </summary>
        private void CreateLocalFolder()
        {
            if (string.IsNullOrEmpty(SaveSetPath))
                throw new InvalidOperationException("Disconnected saveset path not set");

            // Delete the directory if it already exists
            Filesystem.Directory.Delete(SaveSetPath, true, true);
            // The old tree is deleted first so the new saveset starts with no leftover files.
            Filesystem.Directory.CreateDirectory(SaveSetPath);

            // Create data structure
            Filesystem.Directory.CreateDirectory(SnapshotPath);
            Filesystem.Directory.CreateDirectory(ReportPath);
            Filesystem.Directory.CreateDirectory(BlockPath);
            Filesystem.Directory.CreateDirectory(SequencePath);
            Filesystem.Directory.CreateDirectory(LogPath);
        }

        private void LoadData()
        {
            // A null result is replaced by an empty data set with uninitialised referential hashes
            // and empty collections.
            DisconnectedBackupData backupData = DisconnectedBackupData.LoadFromFile(Filesystem, _dataFileName);
            if (null == backupData)
            {
                backupData = new DisconnectedBackupData
                {
                    BlockReferentialHash = OoConstants.HashRefNotInit,
                    SequenceReferentialHash = OoConstants.HashRefNotInit,
                    SnapShots = new List<SnapshotElement>(),
                    UUIDs = new Dictionary<string, UuidData>(),
                    BaseSnapshots = new Dictionary<Guid, string>()
                };
            }

            BackupData = backupData;
        }

        protected void SaveData()
        {
            // Writes the whole BackupData back to data.bin.
            BackupData.SaveToFile(Filesystem, _dataFileName);
        }

        /// <summary>
        /// Unlike the connected version, a batch is flushed at exactly 1000 entries. For example,
        /// 2500 hashes come out as 1000, 1000 and 500.
        /// </summary>
        private IEnumerable<IEnumerable<byte[]>> GetReferential(int hashLength, string datapath, byte headerVersion)
        {
            List<byte[]> hashes = new List<byte[]>(1000);
            using (ContentFinder content = new ContentFinder(Filesystem, datapath, headerVersion))
            {
                foreach (byte[] hashref in content.ReadReferential(hashLength))
                {
                    hashes.Add(hashref);
                    if (hashes.Count == 1000)
                    {
                        yield return hashes.ToArray();
                        hashes.Clear();
                    }
                }

                if (hashes.Any())
                {
                    yield return hashes.ToArray();
                }
            }
        }

        /// <summary>
        /// Lazy iterator: the ContentFinder stays open until enumeration ends or the enumerator is
        /// disposed.
        /// </summary>
        public IEnumerable<List<byte[]>> GetSequencesByHash(IProcessControl processControl, List<byte[]> sequences)
        {
            using (ContentFinder content = new ContentFinder(Filesystem, SequencePath, 1))
            {
                // Load encryption service
                ICryptoService crypto = MainContainer.Resolve<ICryptoService>();

                // The repository is built once from the sequence content, after any stale temp
                // folder has been deleted. Later calls reuse it, so sequence files written after
                // that point are not seen until FinalizeOperation.
                if (_sequenceRepo == null)
                {
                    if (Filesystem.Directory.Exists(false, _sequenceRepoPath))
                        Filesystem.Directory.Delete(_sequenceRepoPath, true, true);
                    Filesystem.Directory.CreateDirectory(_sequenceRepoPath);
                    _sequenceRepo = new HashDataRepository(_sequenceRepoPath, crypto);
                    content.InitialiseHashRepository(_sequenceRepo, crypto.HashLength);
                }

                foreach (byte[] requestedhash in sequences)
                {
                    List<byte[]> currentSequences = null;
                    // A missing hash stops the enumeration with an exception, after the lists for
                    // earlier hashes have already been yielded.
                    if (!_sequenceRepo.Exists(requestedhash))
                        throw new HashNotFoundException(
                            $"Sequence with hash {requestedhash.ToHex()} not found");

                    var sequenceData = _sequenceRepo.GetDataValue(requestedhash);
                    // The stored content for the hash is read and sliced using the crypto hash
                    // length, and the resulting pieces become the yielded list.
                    currentSequences =
                        new List<byte[]>(content.GetContentReader(sequenceData).ReadContent(sequenceData).Slice(crypto.HashLength));

                    yield return currentSequences;
                }
            }
        }
        #endregion
    }
}
