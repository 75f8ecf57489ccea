/*
 * Base for the connected communication provider, which forwards each call to the HTTP protocol
 * provider, scoped to one saveset id and, for sequence lookups, to a per-instance job id. The
 * referential and sequence queries first download the server response into a temporary file. They
 * then read it back lazily as hash batches, and delete the file when enumeration ends or the
 * enumerator is disposed. Building an instance resets the protocol connection and starts a ping
 * worker, which Dispose releases. Subclasses supply the report sending and the operation
 * finalization.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using NLog;
using Newtonsoft.Json.Converters;
using GarraLia.ServiceCommon.DTO;
using Newtonsoft.Json;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// Implements every ICommProvider member except the report and finalization methods, mostly as
    /// one-line forwards that pass SavesetId to ProtocolProvider.
    /// </summary>
    public abstract class CommProviderBase : ICommProvider
    {
        /// <summary>
        /// A fresh GUID with its dashes removed, so 32 hex characters, created per provider
        /// instance and sent with sequence-by-hash requests.
        /// </summary>
        protected readonly string JobId;

        protected readonly long SavesetId;
        protected readonly IHttpProtocolProvider ProtocolProvider;
        protected readonly IFileSystem Filesystem;
        protected readonly ICryptoService CryptoService;
        protected readonly IUnityContainer MainContainer;
        protected readonly bool IsBackup;

        /// <summary>
        /// Runs against the protocol provider's non-proxy instance for the lifetime of this object
        /// and is released only by Dispose.
        /// </summary>
        private readonly PingWorker _pingWorker;

        /// <summary>
        /// The file system and crypto service are resolved once from the container here, so they
        /// must be registered before any provider is built.
        /// </summary>
        protected CommProviderBase(string backupName, long savesetId, IHttpProtocolProvider protocolProvider, IUnityContainer container, bool isBackup)
        {
            JobId = System.Guid.NewGuid().ToString().Replace("-","");
            // Only restore jobs log their id; backup jobs still get one.
            if (!isBackup) _logger.Info("Restore Job Id: "+JobId);
            MainContainer = container;
            Name = backupName;
            SavesetId = savesetId;
            ProtocolProvider = protocolProvider;
            Filesystem = MainContainer.Resolve<IFileSystem>();
            CryptoService = MainContainer.Resolve<ICryptoService>();
            IsBackup = isBackup;

            // The connection is reset before the ping worker is created, so the worker starts on
            // the reset connection.
            protocolProvider.ResetConnection();


            // The worker gets the non-proxy instance, the backup/restore flag and the literal
            // 600000.
            _pingWorker = new PingWorker(ProtocolProvider.NonProxyInstance, isBackup, 600000);
        }



        #region ICommProvider Members

        /// <summary>
        /// Declared without readonly, so subclasses can replace it.
        /// </summary>
        protected Logger _logger = LogManager.GetCurrentClassLogger();


        public string Name { get; }

        public string UUID { get; set; }

        public abstract void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime);

        public abstract void SendErrorReport(ReportInfo reportInfo, Stream reportStream);

        /// <summary>
        /// Picks the saveset whose Id equals SavesetId from the list returned by GetSaveSets(true);
        /// with no match the status falls back to SaveSetStatus.None and the method returns a null
        /// config.
        /// </summary>
        public virtual BackupConfig GetSaveSetConfig(out SaveSetStatus saveSetStatus)
        {
            var saveSet = ProtocolProvider.GetSaveSets(true).FirstOrDefault(s => s.Id == SavesetId);
            saveSetStatus = saveSet?.Status ?? SaveSetStatus.None;
            return saveSet?.Config;
        }

        public virtual void GetSnapshot(long snapshotId, string snapshotFilename)
        {
            ProtocolProvider.GetSnapshot(SavesetId, snapshotId, snapshotFilename);
        }

        public virtual ReferentialHashes GetReferentialHashes()
        {
            return ProtocolProvider.GetReferentialHashes(SavesetId);
        }

        /// <summary>
        /// This is an iterator, so nothing is downloaded until enumeration starts; the temp file
        /// stays open across yields and is removed in finally once the caller finishes or disposes
        /// the enumerator.
        /// </summary>
        public virtual IEnumerable<IEnumerable<byte[]>> GetBlockReferential(int hashLength)
        {
            string tempfile = Filesystem.Path.GetTempFilename();
            try
            {
                using (Stream tempStream = Filesystem.File.Create(tempfile))
                {
                    ProtocolProvider.GetBlockReferential(SavesetId, tempStream);
                    foreach (var hashes in Enumerable(hashLength, tempStream))
                    {
                        yield return hashes;
                    }
                }
            }
            finally
            {
                // The existence check keeps the finally block from failing when Create itself
                // threw before the file was made.
                if (Filesystem.File.Exists(false, tempfile))
                    Filesystem.File.Delete(tempfile);
            }
        }

        /// <summary>
        /// Expects the downloaded file to hold, for each requested hash in order, an Int32 byte
        /// count followed by that many bytes. Those bytes are split into chunks of the hash's own
        /// length, and each list is yielded lazily.
        /// </summary>
        public virtual IEnumerable<List<byte[]>> GetSequencesByHash(IProcessControl processControl, List<byte[]> sequences)
        {
            string tempfile = Filesystem.Path.GetTempFilename();
            try
            {
                using (Stream tempStream = Filesystem.File.Create(tempfile))
                {
                    ProtocolProvider.GetSequencesByHash(processControl, sequences, SavesetId, JobId, tempStream);
                    // The protocol provider leaves the position at the end of what it wrote, so it
                    // is rewound before parsing.
                    tempStream.Position = 0;
                    using (BinaryReader binaryReader = new BinaryReader(tempStream))
                    {
                        foreach (byte[] hash in sequences)
                        {
                            // BinaryReader reads this Int32 little-endian, so the server's length
                            // prefix must use that byte order.
                            int length = binaryReader.ReadInt32();

                            // Example: with 32-byte hashes, a length of 96 yields 3 entries, while
                            // a length of 100 is rejected because it is not a multiple of 32.
                            if (length % hash.Length != 0) throw new RestoreException("Sequence received is not valid");

                            List<byte[]> contents = new List<byte[]>();
                            for (int i = 0; i < length / hash.Length; i++)
                                contents.Add(binaryReader.ReadBytes(hash.Length));
                            yield return contents;
                        }
                    }
                }
            }
            finally
            {
                Filesystem.File.Delete(tempfile);
            }
        }

        /// <summary>
        /// Same download-to-temp-file pattern as GetBlockReferential, but it asks for the sequence
        /// referential.
        /// </summary>
        public virtual IEnumerable<IEnumerable<byte[]>> GetSequenceReferential(int hashLength)
        {
            string tempfile = Filesystem.Path.GetTempFilename();
            try
            {
                using (Stream tempStream = Filesystem.File.Create(tempfile))
                {
                    ProtocolProvider.GetSequenceReferential(SavesetId, tempStream);
                    foreach (var hashes in Enumerable(hashLength, tempStream))
                    {
                        yield return hashes;
                    }
                }
            }
            finally
            {
                if (Filesystem.File.Exists(false, tempfile))
                    Filesystem.File.Delete(tempfile);
            }
        }


        /// <summary>
        /// Always false for this base, which marks it as the connected provider.
        /// </summary>
        public bool IsDisconnected
        {
            get { return false; }
        }

        public virtual void SendLog(Stream logStream)
        {
            ProtocolProvider.SendLog(SavesetId, logStream, "");
        }

        public abstract void FinalizeOperation(IProcessControl processControl = null);

        public virtual void UpdateComputer(string computerId, string computerName, string computerAddress)
        {
            ProtocolProvider.UpdateComputer(computerId, computerName, computerAddress);
        }

        public virtual ComputerElement CheckComputerSerial(string serial)
        {
            return ProtocolProvider.CheckComputerSerial(serial);
        }

        /// <summary>
        /// Releases only the ping worker; the temp files are cleaned up by their own iterators.
        /// </summary>
        public virtual void Dispose()
        {
            _pingWorker?.Dispose();
        }

        /// <summary>
        /// True only when the reported update level is exactly Critical; any other level returns
        /// false.
        /// </summary>
        public virtual bool CheckForCriticalUpdate()
        {
            return ProtocolProvider.CheckForUpdates().Level == UpdateLevel.Critical;
        }

        /// <summary>
        /// The configuration is synchronized before it is sent to the server.
        /// </summary>
        public virtual void SynchronizeConfiguration()
        {
            MainContainer.Resolve<IPreferencesManager>().SynchronizeConfiguration();
            MainContainer.Resolve<IPreferencesManager>().SendConfigurationToServer();
        }

        #endregion ICommProvider Members


        #region private methods

        /// <summary>
        /// Serializes the DTO with default Json.NET settings into an in-memory UTF-8 buffer; the
        /// caller owns the returned reader and its MemoryStream.
        /// </summary>
        internal static StreamReader GetStreamReaderFromJson<T>(T dto)
        {
            var json = JsonConvert.SerializeObject(dto);
            return new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)));
        }

        /// <summary>
        /// Reads fixed-size hashes from the start of the stream and yields them in arrays. A batch
        /// is flushed once the list passes 1000, so full batches hold 1001 hashes, and the
        /// remainder comes last.
        /// </summary>
        private static IEnumerable<IEnumerable<byte[]>> Enumerable(int hashLength, Stream tempStream)
        {
            // The download leaves the stream at its end, so it is rewound here or nothing would be
            // read.
            tempStream.Position = 0;
            using (BinaryReader binaryReader = new BinaryReader(tempStream))
            {
                List<byte[]> hashes = new List<byte[]>(1000);
                // The reader is disposed when enumeration finishes, which also disposes
                // tempStream; the caller's using then disposes it a second time.
                while (tempStream.Position < tempStream.Length)
                {
                    var hash = binaryReader.ReadBytes(hashLength);
                    // A trailing fragment shorter than hashLength is dropped; for example, 70
                    // bytes with 32-byte hashes yields 2 hashes and ignores the last 6 bytes.
                    if (hash.Length == hashLength) hashes.Add(hash);
                    if (hashes.Count > 1000)
                    {
                        yield return hashes.ToArray();
                        hashes.Clear();
                    }
                }
                // Skipping an empty final batch means an empty file yields no batches at all.
                if (hashes.Any()) yield return hashes.ToArray();
            }
        }

        /// <summary>
        /// Writes the title line, then one line per action, adding the compressed and uncompressed
        /// sizes only when they are positive.
        /// </summary>
        protected void LogReportAction(string title, ReportActionType[] actions)
        {
            _logger.Info(title + " : ");
            foreach (var action in actions)
            {
                var logAction = $"  * {action.ModeName} : {action.Number}";
                if (action.SizeCompressed > 0) logAction += $", comp. size = {action.SizeCompressed}";
                if (action.SizeUncompressed > 0) logAction += $", uncomp. size = {action.SizeUncompressed}";
                _logger.Info(logAction);
            }

        }

        #endregion
    }

    /// <summary>
    /// Request body for saveset creation; the JSON keys are lowercase and both enums are serialized
    /// by name through StringEnumConverter rather than as numbers.
    /// </summary>
    internal class CreateSaveSetDto
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        [JsonProperty(PropertyName = "storagetype")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SaveSetStorageType StorageType { get; set; }

        [JsonProperty(PropertyName = "savesettype")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SaveSetType SaveSetType { get; set; }
    }
}
