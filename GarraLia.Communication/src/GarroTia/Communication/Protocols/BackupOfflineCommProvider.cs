/*
 * Stores a save set's backup as plain files under one local folder: snapshot databases in
 * "snapshot", block batches in "content", sequence batches in "sequence", and its counters as JSON
 * in data.bin. Each sent block or sequence batch becomes a numbered header_/content_ file pair.
 * After each pair the index advances, the matching reference hash is marked out of date, and the
 * counters are saved. Snapshot sends and syncs copy the database to a temp file and delegate to
 * the base provider. They then rename the file to the returned id, or mark both reference hashes
 * out of date when nothing is returned. Referential reads scan the stored files through
 * ContentFinder in batches of 1000 hashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.DataAccess.Blocks;
using GarroTia.IOSystem.FileSystem;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.Communication.Protocols
{
    public class BackupOfflineCommProvider : BackupCommProvider
    {
        #region fields

        /// <summary>
        /// Number used in the name of the next block file pair. It starts at 1 unless data.bin
        /// gives another value, and it advances only after both files were written.
        /// </summary>
        protected int BlockIndex = 1;

        /// <summary>
        /// Same role as BlockIndex, for the sequence folder.
        /// </summary>
        protected int SequenceIndex = 1;
        /// <summary>
        /// Reported by GetReferentialHashes. HashRefNotInit without data.bin, HashRefOutOfDate
        /// after any new batch or a snapshot with no result, otherwise the hashes stored with the
        /// last snapshot.
        /// </summary>
        protected internal byte[] BlockHashRef = OoConstants.HashRefNotInit;
        protected internal byte[] SequenceHashRef = OoConstants.HashRefNotInit;

        protected readonly string SnapshotPath;
        protected internal readonly string BlockPath;
        protected internal readonly string SequencePath;
        /// <summary>
        /// Frame format version from the save set config, used as the header version when reading
        /// block files. Sequence files are always read with version 1.
        /// </summary>
        protected internal readonly byte CipherVersion;

        private readonly string _dataFileName;

        /// <summary>
        /// Persisted in data.bin and false when that file is missing. Derived classes use it to
        /// decide whether cleanup must run again.
        /// </summary>
        protected internal bool IsClean;

        /// <summary>
        /// Built on the first GetSequencesByHash call and reused by later calls without rescanning
        /// SequencePath.
        /// </summary>
        private HashDataRepository _sequenceRepo;
        /// <summary>
        /// A fixed folder name under the filesystem temp folder, so it is the same for every
        /// instance, and it is wiped before each build.
        /// </summary>
        private readonly string _sequenceRepoPath;

        #endregion

        #region ctors

        public BackupOfflineCommProvider(IHttpProtocolProvider protocolProvider, ISaveSetExt saveSet, IUnityContainer container, string path,
                                 ScheduleInfo schedule)
            : base(protocolProvider, saveSet, container, schedule)
        {
            Logger = log4net.LogManager.GetLogger("BackupOfflineCommProvider");

            CipherVersion = saveSet.SaveSetElement.Config.FrameFormatVersion;

            Filesystem.Directory.CreateDirectory(path);

            SnapshotPath = string.Format(@"{0}\{1}", path, "snapshot");
            Filesystem.Directory.CreateDirectory(SnapshotPath);

            BlockPath = string.Format(@"{0}\{1}", path, "content");
            Filesystem.Directory.CreateDirectory(BlockPath);

            SequencePath = string.Format(@"{0}\{1}", path, "sequence");
            Filesystem.Directory.CreateDirectory(SequencePath);

            _dataFileName = string.Format(@"{0}\{1}", path, "data.bin");

            _sequenceRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "sequence");

            // Called last because it needs _dataFileName and writes to the fields set above.
            LoadData();
        }

        #endregion

        #region ICommProvider Members

        /// <summary>
        /// An iterator: nothing runs until enumeration, and the ContentFinder is disposed when
        /// enumeration ends or is abandoned. One list is yielded per requested hash, in order. A
        /// hash missing from the repository throws HashNotFoundException partway through, after
        /// earlier lists were already yielded.
        /// </summary>
        public override IEnumerable<List<byte[]>> GetSequencesByHash(IProcessControl processControl, List<byte[]> sequences)
        {
            using (var contentFinder = new ContentFinder(Filesystem, SequencePath, 1))
            {
                var crypto = MainContainer.Resolve<ICryptoService>();

                if (_sequenceRepo == null)
                {
                    // Clears any leftover folder, since another instance uses the same path,
                    // before indexing the sequence files into a fresh repository.
                    if (Filesystem.Directory.Exists(false, _sequenceRepoPath))
                        Filesystem.Directory.Delete(_sequenceRepoPath, true, true);

                    Filesystem.Directory.CreateDirectory(_sequenceRepoPath);

                    _sequenceRepo = new HashDataRepository(_sequenceRepoPath, crypto);
                    contentFinder.InitialiseHashRepository(_sequenceRepo, crypto.HashLength);
                }

                foreach (byte[] sequence in sequences)
                {
                    List<byte[]> hashs = null;
                    if (!_sequenceRepo.Exists(sequence))
                        throw new HashNotFoundException(string.Format("Sequence with hash {0} not found", sequence.ToHex()));
                    
                    var data = _sequenceRepo.GetDataValue(sequence);
                    // The stored value for the hash is read through the reader that ContentFinder
                    // picks for it, and then passed through Slice with the hash length to form
                    // this sequence's list of hashes.
                    hashs = new List<byte[]>(contentFinder.GetContentReader(data).ReadContent(data).Slice(crypto.HashLength));
                    yield return hashs;
                }
            }
        }

        public override SnapshotCreationInfo SyncSnapshot(Guid taskId, StreamReader scheduleDto, StreamReader beginReport,
                                                          StreamReader endReport,
                                                          Stream dbSnapshot, Stream dbReport, ProgressHandler progressHandler)
        {
            // The same temp name as SendSnapshot, inside the snapshot folder.
            var tempPath = string.Format(@"{0}\{1}", SnapshotPath, "temp");

            try
            {
                using (Stream temp = Filesystem.File.Create(tempPath))
                {
                    dbSnapshot.Seek(0, SeekOrigin.Begin);
                    dbSnapshot.CopyTo(temp, 32768);
                }               
                // The end report is read from its start to take the block and sequence reference
                // hashes it records. The database stream is rewound after the copy so the base
                // call reads it from the beginning.
                endReport.BaseStream.Seek(0, SeekOrigin.Begin);
                var endBackupReport = JsonConvert.DeserializeObject<EndBackupReport>(endReport.ReadToEnd());
                dbSnapshot.Seek(0, SeekOrigin.Begin);

                var result = base.SyncSnapshot(taskId, scheduleDto, beginReport, endReport, dbSnapshot, dbReport, progressHandler);

                // With a result, the report's hashes become current and the temp file is renamed
                // to the snapshot id. With none, the temp file stays and both hashes are marked
                // out of date.
                if (result != null)
                {
                    BlockHashRef = endBackupReport.BlockHashRef;
                    SequenceHashRef = endBackupReport.SequenceHashRef;

                    var finalPath = string.Format(@"{0}\{1}", SnapshotPath, result.Id);
                    Filesystem.File.Move(tempPath, finalPath);
                }
                else
                {
                    BlockHashRef = OoConstants.HashRefOutOfDate;
                    SequenceHashRef = OoConstants.HashRefOutOfDate;
                }

                return result;
            }
            catch (Exception)
            {
                // The temp file is removed before rethrowing. The finally block still saves
                // data.bin, with any hash changes made before the failure.
                if (Filesystem.File.Exists(false, tempPath)) Filesystem.File.Delete(tempPath);
                throw;
            }
            finally
            {
                SaveData();
            }
        }

        public override SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, Stream dbStream, byte[] snapshotHash, byte[] blockHashRef,
                                                          byte[] sequenceHashRef, BackupsInfo backupsInfo, Stream reportStream,
                                                          ProgressHandler progressHandler)
        {
            // Same flow as SyncSnapshot, but the reference hashes to adopt come from the arguments
            // instead of an end report.
            string tempPath = string.Format(@"{0}\{1}", SnapshotPath, "temp");

            try
            {
                using (Stream temp = Filesystem.File.Create(tempPath))
                {
                    dbStream.Seek(0, SeekOrigin.Begin);
                    dbStream.CopyTo(temp, 32768);
                }
                dbStream.Seek(0, SeekOrigin.Begin);

                var result = base.SendSnapshot(snapshotDbVersion, dbStream, snapshotHash, blockHashRef, sequenceHashRef, backupsInfo,
                                               reportStream, progressHandler);

                if (result != null)
                {
                    BlockHashRef = blockHashRef;
                    SequenceHashRef = sequenceHashRef;

                    var finalPath = string.Format(@"{0}\{1}", SnapshotPath, result.Id);
                    Filesystem.File.Move(tempPath, finalPath);
                }
                else
                {
                    BlockHashRef = OoConstants.HashRefOutOfDate;
                    SequenceHashRef = OoConstants.HashRefOutOfDate;
                }

                return result;
            }
            catch (Exception)
            {
                if (Filesystem.File.Exists(false, tempPath)) Filesystem.File.Delete(tempPath);
                throw;
            }
            finally
            {
                SaveData();
            }
        }

        public override ReferentialHashes GetReferentialHashes()
        {
            return new ReferentialHashes {BlockHash = BlockHashRef, SequenceHash = SequenceHashRef};
        }

        /// <summary>
        /// A sync writes blocks locally exactly like a send.
        /// </summary>
        public override void SyncBlocks(Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            SendBlocks(processControl, header, content, progressHandler);
        }

        public override void SendBlocks(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
        {
            // Example: with BlockIndex 3 the pair is content\header_3 and content\content_3.
            string headerPath = string.Format(@"{0}\{1}{2}", BlockPath, "header_", BlockIndex);
            string contentPath = string.Format(@"{0}\{1}{2}", BlockPath, "content_", BlockIndex);

            // On failure WriteData removes both files and rethrows, so the index is not advanced
            // and the same names are reused on the next call.
            WriteData(headerStream, contentStream, headerPath, contentPath);

            BlockIndex++;
            BlockHashRef = OoConstants.HashRefOutOfDate;
            // Saved at once, so a restart does not reuse the index that was just written.
            SaveData();

            Logger.Info(string.Format("Block write to files '{0}' and '{1}'", headerPath, contentPath));
        }

        public override IEnumerable<IEnumerable<byte[]>> GetBlockReferential(int hashLength)
        {
            foreach (var hashes in GetReferential(hashLength, BlockPath, CipherVersion))
                yield return hashes;
        }

        public override void SyncSequences(Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            // A sync writes sequences locally exactly like a send.
            SendSequences(processControl, header, content, progressHandler);
        }

        public override void SendSequences(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
        {
            string headerPath = string.Format(@"{0}\{1}{2}", SequencePath, "header_", SequenceIndex);
            string contentPath = string.Format(@"{0}\{1}{2}", SequencePath, "content_", SequenceIndex);

            // On failure no index change is made, as for blocks.
            WriteData(headerStream, contentStream, headerPath, contentPath);

            SequenceIndex++;
            SequenceHashRef = OoConstants.HashRefOutOfDate;
            SaveData();

            Logger.Info(string.Format("Sequence write to files '{0}' and '{1}'", headerPath, contentPath));
        }

        public override IEnumerable<IEnumerable<byte[]>> GetSequenceReferential(int hashLength)
        {
            foreach (var hashes in GetReferential(hashLength, SequencePath, 1))
                yield return hashes;
        }

        /// <summary>
        /// Collects hashes from the stored files into batches of 1000, yields any remainder, and
        /// yields nothing when there are no hashes. Example: 2500 hashes give batches of 1000, 1000
        /// and 500. ToArray gives each batch its own copy before the list is cleared and reused.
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

                if (hashes.Any()) yield return hashes.ToArray();
            }
        }

        #endregion

        #region code

        /// <summary>
        /// Each source stream is rewound, so the whole stream is copied whatever its position. The
        /// header file is written before the content file. Any failure deletes both files before
        /// rethrowing.
        /// </summary>
        private void WriteData(Stream headerStream, Stream contentStream, string header, string content)
        {
            try
            {
                using (Stream headerFile = Filesystem.File.Create(header))
                {
                    headerStream.Seek(0, SeekOrigin.Begin);
                    headerStream.CopyTo(headerFile, 32768);
                }
                using (Stream contentFile = Filesystem.File.Create(content))
                {
                    contentStream.Seek(0, SeekOrigin.Begin);
                    contentStream.CopyTo(contentFile, 32768);
                }
            }
            catch
            {
                if (Filesystem.File.Exists(false, header)) Filesystem.File.Delete(header);
                if (Filesystem.File.Exists(false, content)) Filesystem.File.Delete(content);
                throw;
            }
        }

        private void LoadData()
        {
            // Without data.bin the indexes keep their field default of 1 and IsClean stays false.
            if (Filesystem.File.Exists(false, _dataFileName))
            {
                using (var reader = new StreamReader(Filesystem.File.OpenRead(false, _dataFileName)))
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
                Logger.Info("Local backup data not found, start with default indexes");
            }

            Logger.Info("Local backup data loaded :");
            Logger.Info(string.Format("    - Block index        : {0}", BlockIndex));
            Logger.Info(string.Format("    - Sequence index     : {0}", SequenceIndex));
            Logger.Info(string.Format("    - Block ref. hash    : {0}", BlockHashRef.ToHex()));
            Logger.Info(string.Format("    - Sequence ref. hash : {0}", SequenceHashRef.ToHex()));
            Logger.Info(string.Format("    - Is clean           : {0}", IsClean));
        }

        protected internal void SaveData()
        {
            // FileMode.Create replaces the whole file each time, so data.bin always holds only the
            // current values.
            using (var writer = new StreamWriter(Filesystem.File.Open(_dataFileName, FileMode.Create, FileAccess.Write)))
            {
                var data = new LocalBackupData
                {
                    IsClean = IsClean,
                    BlockIndex = BlockIndex,
                    SequenceIndex = SequenceIndex,
                    BlockHash = BlockHashRef,
                    SequenceHash = SequenceHashRef
                };
                writer.Write(JsonConvert.SerializeObject(data));
            }
        }

        #endregion
    }

    /// <summary>
    /// JSON shape of data.bin. The property names are the stored keys, so renaming one stops older
    /// files from loading that value.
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
