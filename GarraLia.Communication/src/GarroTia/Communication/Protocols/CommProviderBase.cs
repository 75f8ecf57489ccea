/*
 * Gives a client access to one saveset held on a server, mostly by passing calls to the HTTP
 * protocol provider with the saveset id filled in. The constructor resets the provider's
 * connection and starts a ping worker that runs until Dispose. Block and sequence referentials are
 * first downloaded in full to a temporary file, then read back lazily in batches by the private
 * Enumerable helper. GetSequencesByHash reads a length-prefixed reply in the same order as the
 * requested hashes. Reports stay abstract for derived classes, and CreateSaveSetDto sets the JSON
 * shape of a saveset creation request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.Business;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using log4net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.Communication.Protocols
{
    /// <summary>
    ///     This class should never be used straight away
    /// </summary>
    public abstract class CommProviderBase : ICommProvider
    {
        protected readonly long SavesetId;
        protected readonly IHttpProtocolProvider ProtocolProvider;
        protected readonly IFileSystem Filesystem;
        protected readonly IUnityContainer MainContainer;
        private readonly PingWorker _pingWorker;
        protected ILog Logger = LogManager.GetLogger("CommProviderBase");

        /// <summary>
        ///     Constructor for <see cref="CommProviderBase" />.
        /// </summary>
        /// <param name="backupName"></param>
        /// <param name="savesetId"></param>
        /// <param name="protocolProvider"></param>
        /// <param name="container"></param>
        /// <param name="isBackup"></param>
        protected CommProviderBase(string backupName, long savesetId, IHttpProtocolProvider protocolProvider,
            IUnityContainer container, bool isBackup)
        {
            MainContainer = container;
            Name = backupName;
            SavesetId = savesetId;

            ProtocolProvider = protocolProvider;
            Filesystem = MainContainer.Resolve<IFileSystem>();

            protocolProvider.ResetConnection();
            // The worker is made on every construction and stopped only by Dispose, so a provider
            // that is never disposed leaves it running.
            _pingWorker = new PingWorker(ProtocolProvider.NonProxyInstance, isBackup, 600000L);
        }

        #region ICommProvider Members

        public string Name { get; private set; }

        public string UUID { get; set; }

        /// <summary>
        ///     Get the saveset configuration from the ProtocolProvider.
        /// </summary>
        /// <param name="saveSetStatus"></param>
        public virtual BackupConfig GetSaveSetConfig(out SaveSetStatus saveSetStatus)
        {
            // Every saveset is fetched and searched by id; if none matches, the status falls back
            // to Error and the returned config is null.
            SaveSetElement saveSet = ProtocolProvider.GetSaveSets(true).FirstOrDefault(s => s.Id == SavesetId);
            saveSetStatus = saveSet?.Status ?? SaveSetStatus.Error;
            return saveSet?.Config;
        }

        /// <summary>
        ///     Get the client snapshot on the server from the specified saveset id and the snapshot id,
        ///     and write the file to a defined path.
        /// </summary>
        /// <param name="snapshotId"></param>
        /// <param name="snapshotFilename"></param>
        public virtual void GetSnapshot(long snapshotId, string snapshotFilename)
        {
            ProtocolProvider.GetSnapshot(SavesetId, snapshotId, snapshotFilename);
        }

        public virtual ReferentialHashes GetReferentialHashes()
        {
            return ProtocolProvider.GetReferentialHashes(SavesetId);
        }

        public virtual IEnumerable<IEnumerable<byte[]>> GetBlockReferential(int hashLength)
        {
            // Because this is an iterator, nothing is downloaded and no temp file exists until the
            // first MoveNext. The finally block removes the file when enumeration ends or the
            // enumerator is disposed, so callers should finish the loop or dispose it, as foreach
            // does.
            string tempfile = Filesystem.Path.GetTempFilename();
            try
            {
                using (Stream tempStream = Filesystem.File.Create(tempfile))
                {
                    // The whole response is written to the temp file before the first batch is
                    // yielded.
                    ProtocolProvider.GetBlockReferential(SavesetId, tempStream);

                    foreach (var byteArray in Enumerable(hashLength, tempStream))
                        yield return byteArray;
                }
            }
            finally
            {
                if (Filesystem.File.Exists(false, tempfile))
                    Filesystem.File.Delete(tempfile);
            }
        }

        /// <summary>
        /// The reply holds, for each requested hash in request order, an Int32 byte count followed
        /// by that many bytes of child hashes, each the length of the requested hash. One list is
        /// yielded per requested hash.
        /// </summary>
        public virtual IEnumerable<List<byte[]>> GetSequencesByHash(IProcessControl processControl, List<byte[]> sequences)
        {
            string tempfile = Filesystem.Path.GetTempFilename();
            try
            {
                using (Stream tempStream = Filesystem.File.Create(tempfile))
                {
                    ProtocolProvider.GetSequencesByHash(processControl, sequences, SavesetId, tempStream);
                    tempStream.Position = 0;
                    using (BinaryReader binaryReader = new BinaryReader(tempStream))
                    {
                        foreach (byte[] hash in sequences)
                        {
                            int readlength = binaryReader.ReadInt32();

                            // Example: with a 32-byte hash, a count of 96 gives 3 hashes and a
                            // count of 100 throws; a count of 0 gives an empty list.
                            if (readlength % hash.Length != 0)
                                throw new RestoreException("Sequence received is not valid");

                            List<byte[]> ret = new List<byte[]>();

                            for (int i = 0; i < readlength / hash.Length; i++)
                                ret.Add(binaryReader.ReadBytes(hash.Length));

                            yield return ret;
                        }
                    }
                }
            }
            finally
            {
                Filesystem.File.Delete(tempfile);
            }
        }

        public virtual IEnumerable<IEnumerable<byte[]>> GetSequenceReferential(int hashLength)
        {
            string tempfile = Filesystem.Path.GetTempFilename();
            try
            {
                using (Stream tempStream = Filesystem.File.Create(tempfile))
                {
                    // Same flow as GetBlockReferential, but the server sends the sequence
                    // referential.
                    ProtocolProvider.GetSequenceReferential(SavesetId, tempStream);

                    foreach (var byteArray in Enumerable(hashLength, tempStream))
                        yield return byteArray;
                }
            }
            finally
            {
                if (Filesystem.File.Exists(false, tempfile))
                    Filesystem.File.Delete(tempfile);
            }
        }

        /// <summary>
        /// Fixed at false; the disconnected provider returns true, which lets callers tell the two
        /// apart.
        /// </summary>
        public bool IsDisconnected { get { return false; } }

        /// <summary>
        ///     Send the client log trapped on the client computer to the server.
        /// </summary>
        /// <param name="logStream"></param>
        public virtual void SendLog(Stream logStream)
        {
            ProtocolProvider.SendLog(SavesetId, logStream, "");
        }

        public virtual void UpdateComputer(string computerId, string computerName, string computerAddress)
        {
            ProtocolProvider.UpdateComputer(computerId, computerName, computerAddress);
        }

        public virtual ComputerElement CheckComputerSerial(string serial)
        {
            return ProtocolProvider.CheckComputerSerial(serial);
        }

        /// <summary>
        /// Empty hook that derived classes may override; Dispose always calls it.
        /// </summary>
        public virtual void FinalizeOperation()
        {
        }

        public virtual void Dispose()
        {
            // The operation is finalised before the ping worker is disposed.
            FinalizeOperation();
            _pingWorker?.Dispose();
        }

        public abstract void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime);

        public abstract void SendErrorReport(ReportInfo reportInfo, Stream reportStream);

        public virtual bool CheckForCriticalUpdate()
        {
            var res = ProtocolProvider.CheckForUpdates();

            // Only a Critical level counts; any other level returns false.
            return res.Level == UpdateLevel.Critical;
        }

        public virtual void SynchronizeConfiguration()
        {
            // Synchronize runs before the send. Each call resolves the manager from the container
            // on its own.
            MainContainer.Resolve<IPreferencesManager>().SynchronizeConfiguration();
            MainContainer.Resolve<IPreferencesManager>().SendConfigurationToServer();
        }
        #endregion

        #region Internal methods

        /// <summary>
        ///     Utility to convert the JSON to what the server expects : raw JSON.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dto"></param>
        /// <returns></returns>
        internal static StreamReader GetStreamReaderFromJson<T>(T dto)
        {
            // The DTO is serialized with default Json.NET settings and the UTF-8 bytes are wrapped
            // in a memory stream; the caller owns the returned reader and the stream under it.
            string dtoJson = JsonConvert.SerializeObject(dto);
            return new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(dtoJson)));
        }

        #endregion

        #region Private methods

        /// <summary>
        ///     A common method to get hash referential.
        /// </summary>
        /// <param name="hashLength"></param>
        /// <param name="tempStream"></param>
        /// <returns></returns>
        private static IEnumerable<IEnumerable<byte[]>> Enumerable(int hashLength, Stream tempStream)
        {
            // The download leaves the stream positioned after what was written, so it has to be
            // rewound before reading.
            tempStream.Position = 0;
            using (BinaryReader binaryReader = new BinaryReader(tempStream))
            {
                List<byte[]> hashes = new List<byte[]>(1000);
                // Reads fixed-size hashes until the end of the stream.
                while (tempStream.Position < tempStream.Length)
                {
                    byte[] hash = binaryReader.ReadBytes(hashLength);

                    // A short read at the end of the stream (fewer bytes than hashLength) is
                    // dropped rather than returned as a truncated hash.
                    if (hash.Length == hashLength)
                    {
                        hashes.Add(hash);
                    }

                    // A batch is flushed once the list passes 1000 entries, so full batches hold
                    // 1001 hashes. For example, 2500 hashes come out as 1001, 1001 and 498.
                    // ToArray copies the list, so clearing it does not touch a batch already
                    // yielded.
                    if (hashes.Count > 1000)
                    {
                        yield return hashes.ToArray();
                        hashes.Clear();
                    }
                }

                // Whatever remains is yielded as a final smaller batch; an empty stream yields no
                // batch at all.
                if (hashes.Any())
                {
                    yield return hashes.ToArray();
                }
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Writes one header line and then one line per action. Size parts appear only when
        /// positive, for example "  * Mode : 5, comp. size = 100".
        /// </summary>
        protected void LogReportAction(string title, ReportActionType[] actions)
        {
            Logger.Info($"{title} : ");
            foreach (ReportActionType action in actions)
            {
                string line = $"  * {action.ModeName} : {action.Number}";
                if (action.SizeCompressed > 0)
                {
                    line += $", comp. size = {action.SizeCompressed}";
                }
                if (action.SizeUncompressed > 0)
                {
                    line += $", uncomp. size = {action.SizeUncompressed}";
                }

                Logger.Info(line);
            }
        }

        #endregion
    }

    /// <summary>
    /// Request body for creating a saveset, with lowercase JSON property names.
    /// </summary>
    internal class CreateSaveSetDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum as its member name instead of its number.
        /// </summary>
        [JsonProperty("storagetype")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SaveSetStorageType StorageType { get; set; }

        [JsonProperty("savesettype")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SaveSetType SaveSetType { get; set; }
    }
}
