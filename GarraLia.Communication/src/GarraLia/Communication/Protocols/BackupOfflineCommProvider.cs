/*
 * Stores a save set's backup as plain files under one root path: numbered snapshot database files
 * in snapshot, paired header_N and content_N files for blocks in content, and the same pairs for
 * sequences in sequence. BlockIndex and SequenceIndex give the next N to write. The block and
 * sequence referential hashes record whether the stored referential matches what the last snapshot
 * reported. These values and IsClean live in data.bin, which Initialise loads through LoadData and
 * SaveData rewrites after each block, sequence or snapshot write. Writing blocks or sequences
 * marks the matching hash out of date, while a snapshot that the server accepts sets both hashes
 * from the caller or from the end report. Readers rebuild hash lists from the stored files through
 * ContentFinder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using Unity;
using Unity.Resolution;
using GarraLia.Communication.BackupLocal;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// Base operations for a backup offline provider
    /// </summary>
    public class BackupOfflineCommProvider : BackupCommProvider
    {
        /// <summary>
        /// Root folder of this provider; the snapshot, content and sequence folders and data.bin
        /// sit directly under it.
        /// </summary>
        protected string _path;
        /// <summary>
        /// Suffix for the next file pair. These indexes start at 1 and are replaced by the values
        /// in data.bin when that file exists.
        /// </summary>
        protected int BlockIndex = 1;
        protected int SequenceIndex = 1;
        /// <summary>
        /// Either a hash reported with a stored snapshot or one of the HashRefNotInit and
        /// HashRefOutOfDate markers; GetReferentialHashes returns these values.
        /// </summary>
        protected internal byte[] BlockHashRef = OoConstants.HashRefNotInit;
        protected internal byte[] SequenceHashRef = OoConstants.HashRefNotInit;

        protected readonly string SnapshotPath;
        protected internal readonly string BlockPath;
        protected internal readonly string SequencePath;
        /// <summary>
        /// Frame format version from the save set config, used as the header version when reading
        /// blocks; sequences are read with version 1.
        /// </summary>
        protected internal readonly byte CipherVersion;

        private readonly string _dataFileName;
        /// <summary>
        /// Written to data.bin. It defaults to true when no data file exists, and the local cleanup
        /// sets it.
        /// </summary>
        protected internal bool IsClean;

        /// <summary>
        /// Repository of sequence headers, built by the first GetSequencesByHash call and reused by
        /// later calls on this instance.
        /// </summary>
        private IHashDataRepository<IHeaderIndexData> _sequenceRepo;
        private readonly string _sequenceRepoPath;

        public BackupOfflineCommProvider(IHttpProtocolProvider protocolProvider,
            ISaveSet saveSet,
            IUnityContainer container,
            string path, ScheduleInfo schedule)
            : base(protocolProvider, saveSet, container, schedule)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _path = path;
            CipherVersion = saveSet.SaveSetElement.Config.FrameFormatVersion;

            SnapshotPath = Filesystem.Path.Combine(path, "snapshot");
            BlockPath = Filesystem.Path.Combine(path, "content");
            SequencePath = Filesystem.Path.Combine(path, "sequence");

            _dataFileName = Filesystem.Path.Combine(path, "data.bin");
            // The sequence repository sits in the temp folder rather than under _path, so it is
            // not stored with the backup.
            _sequenceRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "sequence");
        }

        /// <summary>
        /// The folders must exist before LoadData, and LoadData must run before any write;
        /// otherwise the indexes and hashes keep their field defaults.
        /// </summary>
        public override void Initialise(IProcessControl processControl, IProgressEvent progressHelper)
        {
            base.Initialise(processControl, progressHelper);

            // create all functional dirs
            Filesystem.Directory.CreateDirectory(_path);
            Filesystem.Directory.CreateDirectory(SnapshotPath);
            Filesystem.Directory.CreateDirectory(BlockPath);
            Filesystem.Directory.CreateDirectory(SequencePath);
            
            LoadData();
        }
        
        /// <summary>
        /// Yields, for each requested sequence hash in order, the list of hashes stored in that
        /// sequence. A hash missing from the repository throws HashNotFoundException when its turn
        /// comes. As an iterator, nothing runs until enumeration starts, and the ContentFinder is
        /// disposed when enumeration ends.
        /// </summary>
        public override IEnumerable<List<byte[]>> GetSequencesByHash(IProcessControl processControl, List<byte[]> sequences)
        {
            using (var contentFinder = new ContentFinder(Filesystem, SequencePath, 1))
            {
                var crypto = MainContainer.Resolve<ICryptoService>();

                if (_sequenceRepo == null)
                {
                    // A repository left over from an earlier run is deleted, so the index is
                    // rebuilt from the current sequence files.
                    if (Filesystem.Directory.Exists(false, _sequenceRepoPath))
                    {
                        Filesystem.Directory.Delete(_sequenceRepoPath, true, true);
                    }

                    Filesystem.Directory.CreateDirectory(_sequenceRepoPath);
                    _sequenceRepo = MainContainer.Resolve<BackupLocalHelper>().OpenHashRepository(_sequenceRepoPath, crypto);
                    contentFinder.InitialiseHashRepository(_sequenceRepo, crypto.HashLength);
                }

                foreach (var sequenceHash in sequences)
                {
                    List<byte[]> hashes = null;
                    if (!_sequenceRepo.Exists(sequenceHash))
                    {
                        throw new HashNotFoundException("Sequence with hash " + sequenceHash.ToHex() + " not found");
                    }

                    var header = _sequenceRepo.GetDataValue(sequenceHash);
                    // The stored content is cut into pieces of HashLength bytes; for example, 96
                    // bytes with a 32-byte hash give three hashes.
                    hashes = new List<byte[]>(contentFinder.GetContentReader(header).ReadContent(header).Slice(crypto.HashLength));
                    yield return hashes;
                }
            }
        }

        /// <summary>
        /// Returns LocalStorageCorruptedException wrapping the error when its FileState is
        /// LastChanceBugStateCorruptedFiles, and otherwise the same exception, ready to be thrown.
        /// </summary>
        protected Exception CheckGetException(Exception ex)
        {
            var fileState = GarraLia.ServiceCommon.Exceptions.ExceptionDefinition.Create(ex, IsBackup).FileState;
            return fileState == GarraLia.RemotingSharedLib.Business.SaveSetContent.FileState.LastChanceBugStateCorruptedFiles ? 
                new LocalStorageCorruptedException(ex) : 
                ex;
        }

        public override SnapshotCreationInfo SyncSnapshot(Guid taskId, System.IO.StreamReader scheduleDto, System.IO.StreamReader beginReport, System.IO.StreamReader endReport, System.IO.Stream dbSnapshot, System.IO.Stream dbReport, ProgressHandler progressHandler)
        {
            // The database is first copied to snapshot/temp and renamed to the snapshot id only
            // when the server returns a snapshot.
            var tempFile = Filesystem.Path.Combine(SnapshotPath, "temp");

            SnapshotCreationInfo snapshot = null;
            EndBackupReport backupsEnd;
            try
            {
                // keep
                using (var writer = Filesystem.File.Create(tempFile))
                {
                    dbSnapshot.Seek(0, System.IO.SeekOrigin.Begin);
                    dbSnapshot.CopyTo(writer, 32768);
                }

                endReport.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                // The end report is parsed before the base call because its hashes become the new
                // referential on success.
                backupsEnd = JsonConvert.DeserializeObject<EndBackupReport>(endReport.ReadToEnd());

                // Rewinds the stream, which the copy left at its end, so the base call reads the
                // whole database.
                dbSnapshot.Seek(0, System.IO.SeekOrigin.Begin);
                snapshot = base.SyncSnapshot(taskId, scheduleDto, beginReport, endReport, dbSnapshot, dbReport, progressHandler);
                if (snapshot != null)
                {
                    BlockHashRef = backupsEnd.BlockHashRef;
                    SequenceHashRef = backupsEnd.SequenceHashRef;
                    var snapshotFile = Filesystem.Path.Combine(SnapshotPath, $"{snapshot.Id}");
                    Filesystem.File.Move(tempFile, snapshotFile);
                }
                else
                {
                    // Without a snapshot, both hashes are marked out of date, and the temp copy
                    // stays on disk.
                    BlockHashRef = OoConstants.HashRefOutOfDate;
                    SequenceHashRef = OoConstants.HashRefOutOfDate;
                }
            }
            catch (Exception ex)
            {
                // On failure the temp copy is removed, and the finally block still writes
                // data.bin.
                if (Filesystem.File.Exists(false, tempFile)) { Filesystem.File.Delete(tempFile); }
                throw CheckGetException(ex);
            }
            finally
            {
                SaveData();
            }

            return snapshot;
        }

        public override SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, System.IO.Stream dbStream, byte[] snapshotHash, byte[] blockHashRef, byte[] sequenceHashRef, BackupsInfo backupsInfo, System.IO.Stream reportStream, ProgressHandler progressHandler)
        {
            // Uses the same temp-then-rename scheme as SyncSnapshot, but the new hashes come from
            // the arguments instead of an end report.
            var tempFile = Filesystem.Path.Combine(SnapshotPath, "temp");

            SnapshotCreationInfo snapshot = null;
            try
            {
                // always keep.
                using (var writer = Filesystem.File.Create(tempFile))
                {
                    dbStream.Seek(0, System.IO.SeekOrigin.Begin);
                    dbStream.CopyTo(writer, 32768);
                }
                dbStream.Seek(0, System.IO.SeekOrigin.Begin);

                snapshot = base.SendSnapshot(snapshotDbVersion, dbStream, snapshotHash, blockHashRef, sequenceHashRef, backupsInfo, reportStream, progressHandler);
                if (snapshot != null)
                {
                    BlockHashRef = blockHashRef;
                    SequenceHashRef = sequenceHashRef;
                    var snapshotFile = Filesystem.Path.Combine(SnapshotPath, $"{snapshot.Id}");
                    Filesystem.File.Move(tempFile, snapshotFile);
                }
                else
                {
                    BlockHashRef = OoConstants.HashRefOutOfDate;
                    SequenceHashRef = OoConstants.HashRefOutOfDate;
                }
            }
            catch (Exception ex)
            {
                // delete file on exception
                if (Filesystem.File.Exists(false, tempFile)) { Filesystem.File.Delete(tempFile); }
                throw CheckGetException(ex);
            }
            finally
            {
                SaveData();
            }

            return snapshot;
        }

        public override ReferentialHashes GetReferentialHashes()
        {
            return new ReferentialHashes { BlockHash = BlockHashRef, SequenceHash = SequenceHashRef };
        }

        /// <summary>
        /// Sync and send share one path, so synchronised blocks are written and indexed the same
        /// way as new ones.
        /// </summary>
        public override void SyncBlocks(System.IO.Stream header, System.IO.Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            SendBlocks(processControl, header, content, progressHandler);
        }

        public override void SendBlocks(IProcessControl processControl, System.IO.Stream headerStream, System.IO.Stream contentStream, ProgressHandler progressHandler)
        {
            // With BlockIndex 3 this writes content/header_3 and content/content_3 and then moves
            // the index to 4.
            var headerFile = Filesystem.Path.Combine(BlockPath, $"header_{BlockIndex}");
            var contentFile = Filesystem.Path.Combine(BlockPath, $"content_{BlockIndex}");
            WriteData(headerStream, contentStream, headerFile, contentFile);
            BlockIndex += 1;
            // New block data means the referential no longer matches the last snapshot until
            // another snapshot is accepted.
            BlockHashRef = OoConstants.HashRefOutOfDate;
            // Saving at once puts the advanced index in data.bin, so a later run starts from the
            // next suffix rather than the one just written.
            SaveData();
            _logger.Info($"Block write to files '{headerFile}' and '{contentFile}'");
        }

        public override IEnumerable<IEnumerable<byte[]>> GetBlockReferential(int hashLength)
        {
            foreach (var block in GetReferential(hashLength, BlockPath, CipherVersion))
            {
                yield return block;
            }
        }

        public override void SyncSequences(System.IO.Stream header, System.IO.Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            // Forwards to SendSequences, so synchronised sequences get the same numbering and hash
            // marking as new ones.
            SendSequences(processControl, header, content, progressHandler);
        }

        public override void SendSequences(IProcessControl processControl, System.IO.Stream headerStream, System.IO.Stream contentStream, ProgressHandler progressHandler)
        {
            // With SequenceIndex 2 this writes sequence/header_2 and sequence/content_2 and then
            // moves the index to 3.
            var headerFile = Filesystem.Path.Combine(SequencePath, $"header_{SequenceIndex}");
            var contentFile = Filesystem.Path.Combine(SequencePath, $"content_{SequenceIndex}");
            WriteData(headerStream, contentStream, headerFile, contentFile);
            SequenceIndex += 1;
            SequenceHashRef = OoConstants.HashRefOutOfDate;
            SaveData();
            _logger.Info($"Sequence write to files '{headerFile}' and '{contentFile}'");
        }

        public override IEnumerable<IEnumerable<byte[]>> GetSequenceReferential(int hashLength)
        {
            foreach (var sequence in GetReferential(hashLength, SequencePath, 1))
            {
                yield return sequence;
            }
        }

        /// <summary>
        /// Streams every hash found under datapath in arrays of at most 1000, so 2500 hashes come
        /// out as 1000, 1000 and 500. ToArray copies each batch, so clearing the list does not
        /// change what was already yielded.
        /// </summary>
        private IEnumerable<IEnumerable<byte[]>> GetReferential(int hashLength, string datapath, byte headerVersion)
        {
            var hashes = new List<byte[]>(1000);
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
                if (hashes.Any())
                {
                    yield return hashes.ToArray();
                }
            }
        }

        /// <summary>
        /// Both files are written from the start of their streams. If either copy fails, both files
        /// are removed so no half-written pair remains.
        /// </summary>
        private void WriteData(System.IO.Stream headerStream, System.IO.Stream contentStream, string header, string content)
        {
            try
            {
                // keep
                using (var writer = Filesystem.File.Create(header))
                {
                    headerStream.Seek(0, System.IO.SeekOrigin.Begin);
                    headerStream.CopyTo(writer, 32768);
                }

                using (var writer = Filesystem.File.Create(content))
                {
                    contentStream.Seek(0, System.IO.SeekOrigin.Begin);
                    contentStream.CopyTo(writer, 32768);
                }
            }
            catch (Exception ex)
            {
                if (Filesystem.File.Exists(false, header)) { Filesystem.File.Delete(header); }
                if (Filesystem.File.Exists(false, content)) { Filesystem.File.Delete(content); }
                throw CheckGetException(ex);
            }
        }

        /// <summary>
        /// Reads the indexes, hashes and IsClean from data.bin. When the file is absent, only the
        /// hashes and IsClean are reset, and the indexes keep their current field values.
        /// </summary>
        protected void LoadData()
        {
            if (Filesystem.File.Exists(false, _dataFileName))
            {
                using (var reader = new System.IO.StreamReader(Filesystem.File.OpenRead(false, _dataFileName)))
                {
                    var data = JsonConvert.DeserializeObject<LocalBackupData>(reader.ReadToEnd());
                    IsClean = data.IsClean;
                    BlockIndex = data.BlockIndex;
                    SequenceIndex = data.SequenceIndex;
                    BlockHashRef = data.BlockHash;
                    SequenceHashRef = data.SequenceHash;
                }
            }
            else
            {
                BlockHashRef = OoConstants.HashRefNotInit;
                SequenceHashRef = OoConstants.HashRefNotInit;
                IsClean = true;
                _logger.Info("Local backup data not found, start with default indexes");
            }

            _logger.Info("Local backup data loaded :");
            _logger.Info($"    - Block index        : {BlockIndex}");
            _logger.Info($"    - Sequence index     : {SequenceIndex}");
            _logger.Info($"    - Block ref. hash    : {BlockHashRef.ToHex()}");
            _logger.Info($"    - Sequence ref. hash : {SequenceHashRef.ToHex()}");
            _logger.Info($"    - Is clean           : {IsClean}");
        }

        /// <summary>
        /// Replaces data.bin with the current state as JSON; FileMode.Create truncates any existing
        /// file first.
        /// </summary>
        protected internal void SaveData()
        {
            using (var writer = new System.IO.StreamWriter(Filesystem.File.Open(_dataFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write)))
            {
                var data = new LocalBackupData { 
                    IsClean = IsClean, 
                    BlockIndex = BlockIndex, 
                    SequenceIndex = SequenceIndex, 
                    BlockHash = BlockHashRef, 
                    SequenceHash = SequenceHashRef 
                };
                writer.Write(JsonConvert.SerializeObject(data));
            }
        }
    }

    /// <summary>
    /// JSON shape of data.bin; Json.NET writes the byte array hashes as base64 strings.
    /// </summary>
    [Serializable]
    public class LocalBackupData
    {
        public bool IsClean { get; set; }
        public int BlockIndex { get; set; }
        public int SequenceIndex { get; set; }
        public byte[] BlockHash { get; set; }
        public byte[] SequenceHash { get; set; }
    }
}
