/*
 * Serves the communication contract from a saveset stored in a local folder instead of a server.
 * The constructor lays out fixed subfolders for snapshots, reports, block content, sequences and
 * logs, and can wipe and recreate them. It then loads the bookkeeping file data.bin into
 * BackupData, which report methods update and SaveData writes back. Reports and logs become files
 * in their folders, snapshots are unpacked from per-id zip archives, and referentials are read
 * through ContentFinder in batches. Sequence lookups build a temporary hash repository on first
 * use and keep it until FinalizeOperation, which Dispose also calls. File errors pass through
 * CheckGetException so that local corruption surfaces as LocalStorageCorruptedException.
 */
using NLog;
using GarraLia.Communication.BackupLocal;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Unity;

namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// The local counterpart of the connected provider: server-only operations are no-ops or return
    /// fixed values, and IsDisconnected is true.
    /// </summary>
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
        /// Taken from the saveset config's frame format version and used as the header version when
        /// reading block content; sequences are always read with version 1.
        /// </summary>
        protected readonly byte CipherVersion;
        protected readonly bool IsBackup;

        protected Logger _logger;

        /// <summary>
        /// Null if loading data.bin threw in the constructor; the members that read or save it then
        /// fail on first use.
        /// </summary>
        internal DisconnectedBackupData BackupData { get; private set; }

        private readonly string _dataFileName;

        /// <summary>
        /// Lives under the shared temp folder rather than the saveset folder, so it is discarded
        /// and rebuilt per operation.
        /// </summary>
        private readonly string _sequenceRepoPath;
        /// <summary>
        /// Created lazily by the first GetSequencesByHash call and reused by later calls until
        /// FinalizeOperation disposes it.
        /// </summary>
        private IHashDataRepository<IHeaderIndexData> _sequenceRepo;

        /// <summary>
        /// All paths derive from path, so the folder layout is fixed once the object is built. When
        /// createLocalFolder is true the folder is recreated before data.bin is loaded, so the load
        /// then finds no previous data.
        /// </summary>
        protected DisconnectedCommProvider(SaveSetElement savesetElement, IUnityContainer container, string path, bool createLocalFolder, bool isBackup)
        {
            _logger = LogManager.GetCurrentClassLogger();
            MainContainer = container;
            Filesystem = MainContainer.Resolve<IFileSystem>();
            SavesetElement = savesetElement;
            IsBackup = isBackup;
            CipherVersion = savesetElement.Config.FrameFormatVersion;
            SaveSetPath = path;
            SnapshotPath = Filesystem.Path.Combine(SaveSetPath, "snapshot");
            ReportPath = Filesystem.Path.Combine(SaveSetPath, "report");
            BlockPath = Filesystem.Path.Combine(SaveSetPath, "content");
            SequencePath = Filesystem.Path.Combine(SaveSetPath, "sequence");
            LogPath = Filesystem.Path.Combine(SaveSetPath, "log");
            _dataFileName = Filesystem.Path.Combine(SaveSetPath, "data.bin");

            _sequenceRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "sequence");

            if (createLocalFolder) CreateLocalFolder();
            LoadData();
        }

        /// <summary>
        /// Safe to call repeatedly: after the first call the repository field is null and the block
        /// is skipped, and the null field also makes the next lookup rebuild the repository.
        /// </summary>
        public virtual void FinalizeOperation(IProcessControl processControl = null)
        {
            if (this._sequenceRepo != null)
            {
                this._sequenceRepo.Dispose();
                this._sequenceRepo = null;
                if (Filesystem.Directory.Exists(false, this._sequenceRepoPath))
                    Filesystem.Directory.Delete(this._sequenceRepoPath,true,true);
            }
        }

        public virtual void Dispose()
        {
            FinalizeOperation();
        }

        #region ICommProvider
        public string Name => SavesetElement.Name;

        public string UUID { get; set; }

        /// <summary>
        /// Writes the begin report as JSON to a file named from UUID and kind, for example
        /// "abc_Restore_BeginReport"; any report type other than Restauration is labelled Backup.
        /// </summary>
        public virtual void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime)
        {
            string reportKind = reportType == ReportType.Restauration ? "Restore" : "Backup";
            string filename = Filesystem.Path.Combine(ReportPath, $"{UUID}_{reportKind}_BeginReport");
            try
            {
                // ClientDate is built with new DateTime(begintime), so begintime is taken as a
                // tick count.
                var report = new BeginReport { UID = UUID, Method = reportMethod, Type = reportType, ClientDate = new DateTime(begintime) };
                using (var stream = Filesystem.File.Create(filename))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(report);
                    writer.Write(json);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Cannot save {reportKind} BeginReport for {UUID} on saveset id {SavesetElement.Id}");
                // A half-written report file is removed so that a failed save leaves no partial
                // JSON behind.
                if (Filesystem.File.Exists(false, filename))
                    Filesystem.File.Delete(filename);

                throw CheckGetException(e);
            }
        }

        /// <summary>
        /// Stores two files: the summary EndReport as JSON and a raw copy of reportStream as the
        /// detail. The UUID is flagged as having an error report only after both writes succeed.
        /// </summary>
        public virtual void SendErrorReport(ReportInfo reportInfo, Stream reportStream)
        {
            string reportKind = reportInfo.Type == ReportType.Restauration ? "Restore" : "Backup";
            string filename_report = Filesystem.Path.Combine(ReportPath, $"{UUID}_{reportKind}_ErrorReport");
            string filename_reportDetail = Filesystem.Path.Combine(ReportPath, $"{UUID}_{reportKind}_ErrorReportDetail");
            try
            {
                var report = new EndReport { UID = UUID, Actions = reportInfo.GetEndReportActions().ToArray(), ClientDate = new DateTime(reportInfo.EndTime), Result = (int)reportInfo.Result };
                using (var stream = Filesystem.File.Create(filename_report))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(report);
                    writer.Write(json);
                }
                using (var stream = Filesystem.File.Create(filename_reportDetail))
                {
                    // Copies from reportStream's current position without rewinding, unlike
                    // SendLog.
                    reportStream.CopyTo(stream);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Cannot save ErrorReport for {UUID} on saveset id {SavesetElement.Id}");
                // Only the summary file is removed on failure; the detail file is left as is.
                if (Filesystem.File.Exists(false, filename_report))
                    Filesystem.File.Delete(filename_report);

                throw CheckGetException(e);
            }

            // Expects BackupData.UUIDs to already have an entry for UUID; the flag is persisted
            // immediately through SaveData.
            BackupData.UUIDs[UUID].HasErrorReport = true;
            SaveData();
        }

        public virtual void SendLog(Stream logStream)
        {
            // Named by the current time to the second, for example 20240101093000.zip, so two logs
            // saved within the same second target the same file name.
            string filename = Filesystem.Path.Combine(LogPath, $"{TimeService.Now:yyyyMMddHHmmss}.zip");
            try
            {
                using (var stream = Filesystem.File.Create(filename))
                {
                    // The caller's stream is rewound, so it must be seekable, and the whole log is
                    // copied with a 32 KB buffer.
                    logStream.Seek(0, SeekOrigin.Begin);
                    logStream.CopyTo(stream, 32 * 1024);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Cannot save Log saveset id {SavesetElement.Id}");
                if (Filesystem.File.Exists(false, filename))
                    Filesystem.File.Delete(filename);

                throw CheckGetException(e);
            }
        }

        /// <summary>
        /// Returns rather than throws, so each caller writes `throw CheckGetException(e)`. A
        /// corrupt local archive is wrapped in LocalStorageCorruptedException, and any other
        /// exception comes back unchanged.
        /// </summary>
        protected Exception CheckGetException(Exception ex)
        {
            if (ExceptionDefinition.Create(ex, IsBackup).FileState == FileState.LocalArchiveIsCorrupt)
            {
                return new LocalStorageCorruptedException(ex);
            }
            return ex;
        }

        public virtual void UpdateComputer(string computerId, string computerName, string computerAddress) { }

        /// <summary>
        /// The serial is not checked; the computer from the resolved service config is returned, or
        /// null if that resolution gives null.
        /// </summary>
        public virtual ComputerElement CheckComputerSerial(string serial)
        {
            return MainContainer.Resolve<IServiceConfig>()?.GetComputer();
        }

        /// <summary>
        /// Answers from the SaveSetElement passed to the constructor, without reading data.bin.
        /// </summary>
        public virtual BackupConfig GetSaveSetConfig(out SaveSetStatus saveSetStatus)
        {
            saveSetStatus = SavesetElement.Status;
            return SavesetElement.Config;
        }

        public IEnumerable<IEnumerable<byte[]>> GetBlockReferential(int hashLength)
        {
            foreach (var refs in GetReferential(hashLength, BlockPath, CipherVersion))
            {
                yield return refs;
            }
        }


        /// <summary>
        /// Before any referential is recorded, both hashes hold OoConstants.HashRefNotInit, as set
        /// when data.bin was missing.
        /// </summary>
        public ReferentialHashes GetReferentialHashes()
        {
            return new ReferentialHashes { BlockHash = BackupData.BlockReferentialHash, SequenceHash = BackupData.SequenceReferentialHash };
        }

        public IEnumerable<IEnumerable<byte[]>> GetSequenceReferential(int hashLength)
        {
            foreach (var refs in GetReferential(hashLength, SequencePath, 1))
            {
                yield return refs;
            }
        }

        public bool IsDisconnected => true;

        /// <summary>
        /// An id of 0 means the last snapshot in the list; any other id selects the last entry with
        /// that id. Every zip entry in the snapshot archive is appended, in entry order, into one
        /// target file.
        /// </summary>
        public virtual void GetSnapshot(long snapshotId, string snapshotFilename)
        {
            SnapshotElement backup = snapshotId == 0
                ? BackupData.SnapShots.LastOrDefault()
                : BackupData.SnapShots.LastOrDefault(p => p.Id == snapshotId);

            if (backup != null)
            {
                try
                {
                    // FileMode.Create truncates an existing target, so any previous content of
                    // snapshotFilename is replaced.
                    using (Stream stream = Filesystem.File.Open(snapshotFilename, FileMode.Create, FileAccess.ReadWrite))
                    {
                        string filename = Filesystem.Path.Combine(SnapshotPath, $"{backup.Id}");
                        using (ZipArchive zipArchive = new ZipArchive(Filesystem.File.OpenRead(false, filename), ZipArchiveMode.Read))
                        {
                            foreach (ZipArchiveEntry entry in zipArchive.Entries)
                            {
                                using (Stream zfs = entry.Open())
                                {
                                    zfs.CopyTo(stream, 2048);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Error getting last snapshot for saveset id {SavesetElement.Id}");
                    throw CheckGetException(e);
                }
            }
            else
            {
                // Raised both when the list is empty and when no entry matches a non-zero id.
                throw new DataBaseException($"No snapshots exist for Saveset Id {SavesetElement.Id}");
            }
        }

        public virtual bool CheckForCriticalUpdate()
        {
            return false;
        }

        public virtual void SynchronizeConfiguration()
        {
        }
        #endregion

        #region private methodes

        /// <summary>
        /// Refuses an empty path before deleting anything. It then removes the saveset folder and
        /// recreates it with its five subfolders.
        /// </summary>
        private void CreateLocalFolder()
        {
            if (String.IsNullOrEmpty(SaveSetPath)) throw new InvalidOperationException("Disconnected saveset path not set");
            Filesystem.Directory.Delete(SaveSetPath, true, true);
            Filesystem.Directory.CreateDirectory(SaveSetPath);
            Filesystem.Directory.CreateDirectory(SnapshotPath);
            Filesystem.Directory.CreateDirectory(ReportPath);
            Filesystem.Directory.CreateDirectory(BlockPath);
            Filesystem.Directory.CreateDirectory(SequencePath);
            Filesystem.Directory.CreateDirectory(LogPath);
        }

        /// <summary>
        /// A missing file yields null from LoadFromFile and is replaced by empty collections and
        /// not-initialised referential hashes. A read error is only logged, leaving BackupData
        /// unset.
        /// </summary>
        private void LoadData()
        {
            try
            {
                DisconnectedBackupData data = DisconnectedBackupData.LoadFromFile(Filesystem,
                                                                                  MainContainer.Resolve<IServicePlatformFactory>(),
                                                                                  _dataFileName);
                if (data == null)
                {
                    data = new DisconnectedBackupData();
                    data.BlockReferentialHash = OoConstants.HashRefNotInit;
                    data.SequenceReferentialHash = OoConstants.HashRefNotInit;
                    data.SnapShots = new List<SnapshotElement>();
                    data.UUIDs = new Dictionary<string, UuidData>();
                    data.BaseSnapshots = new Dictionary<Guid, string>();
                }
                BackupData = data;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot read synchro data file for saveset " + SavesetElement.Name + ".");
            }
        }

        /// <summary>
        /// Unlike LoadData, save errors are rethrown after mapping, so callers learn that data.bin
        /// was not written.
        /// </summary>
        protected void SaveData()
        {
            try
            {
                BackupData.SaveToFile(Filesystem,
                                      MainContainer.Resolve<IServicePlatformFactory>(),
                                      _dataFileName);
            }
            catch (Exception e)
            {
                throw CheckGetException(e);
            }
        }
        #endregion

        /// <summary>
        /// Streams hashes from the content files under datapath and yields them in arrays of
        /// exactly 1000, followed by a final shorter array if any remain; for example, 2500 hashes
        /// give 1000, 1000, 500.
        /// </summary>
        private IEnumerable<IEnumerable<byte[]>> GetReferential(int hashLength, string datapath, byte headerVersion)
        {
            List<byte[]> hashes = new List<byte[]>(1000);
            using (var contentFinder = new ContentFinder(Filesystem, datapath, headerVersion))
            {
                foreach (var hash in contentFinder.ReadReferential(hashLength))
                {
                    hashes.Add(hash);
                    if (hashes.Count == 1000)
                    {
                        yield return hashes.ToArray();
                        hashes.Clear();
                    }
                }
                if (hashes.Any()) yield return hashes.ToArray();
            }
        }

        /// <summary>
        /// For each requested sequence hash, in order, it yields the list of hashes that the stored
        /// sequence contains. An unknown hash aborts the enumeration with HashNotFoundException.
        /// </summary>
        public IEnumerable<List<byte[]>> GetSequencesByHash(IProcessControl processControl, List<byte[]> sequences)
        {
            using (ContentFinder contentFinder = new ContentFinder(Filesystem, SequencePath, 1))
            {
                ICryptoService crypto = MainContainer.Resolve<ICryptoService>();
                // The first call wipes any leftover repository folder, opens a fresh repository
                // there and has ContentFinder index the sequence files into it; later calls skip
                // this and reuse the index.
                if (this._sequenceRepo == null)
                {
                    if (Filesystem.Directory.Exists(false, this._sequenceRepoPath))
                        Filesystem.Directory.Delete(this._sequenceRepoPath,true,true);
                    Filesystem.Directory.CreateDirectory(this._sequenceRepoPath);

                    this._sequenceRepo = this.MainContainer.Resolve<BackupLocalHelper>()
                                             .OpenHashRepository(this._sequenceRepoPath, crypto);
                    contentFinder.InitialiseHashRepository(this._sequenceRepo, crypto.HashLength);
                }

                foreach (byte[] sequence in sequences)
                {
                    List<byte[]> bHashes = null;
                    if (!this._sequenceRepo.Exists(sequence))
                    {
                        throw new HashNotFoundException("Sequence with hash " + sequence.ToHex() + " not found");
                    }
                    else
                    {
                        IHeaderIndexData sequenceData = this._sequenceRepo.GetDataValue(sequence);
                        // The stored content is cut into HashLength-sized pieces; for example, 96
                        // bytes with 32-byte hashes gives 3 entries.
                        bHashes = new List<byte[]>(contentFinder.GetContentReader(sequenceData)
                                                                .ReadContent(sequenceData)
                                                                .Slice(crypto.HashLength));
                    }

                    yield return bHashes;
                }
            }
        }
    }
}
