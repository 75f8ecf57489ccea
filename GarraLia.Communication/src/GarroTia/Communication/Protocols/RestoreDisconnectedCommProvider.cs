/*
 * Serves a restore from files on disk without a server connection. GetBlocksByHash builds a
 * temporary hash index from the block files under BlockPath on its first call. It then looks up
 * each requested hash in that index and keeps the most repeated blocks in memory;
 * FinalizeOperation disposes and deletes the index. Reports are kept as local files.
 * SendInitialReport records the UUID in BackupData, and SendRestorationReport writes the end
 * report and restore report under ReportPath and flags that UUID. Each of these persists
 * BackupData through SaveData. EndOfflineRestore is not supported here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GarroTia.DataAccess.Blocks;
using GarroTia.IOSystem.FileSystem;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;

namespace GarroTia.Communication.Protocols
{
    public class RestoreDisconnectedCommProvider : DisconnectedCommProvider, IRestoreCommProvider
    {
        /// <summary>
        /// The index folder has the fixed name "content" under TempFolder. It is wiped and
        /// recreated when the index is first built.
        /// </summary>
        private readonly string _blockRepoPath;
        /// <summary>
        /// Null until the first GetBlocksByHash, then reused by later calls until FinalizeOperation
        /// disposes it and resets it to null.
        /// </summary>
        private HashDataRepository _blockRepo;

        public RestoreDisconnectedCommProvider(SaveSetElement savesetElement, IUnityContainer container, string path)
            : base(savesetElement, container, path, false)
        {
            Logger = LogManager.GetLogger("RestoreDisconnectedCommProvider");

            _blockRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "content");
        }

        /// <summary>
        /// This is a lazy iterator, so the work starts on the first MoveNext. If a hash is missing
        /// from the index, HashNotFoundException is thrown when that hash is reached. Blocks
        /// yielded before it have already gone to the caller.
        /// </summary>
        public IEnumerable<byte[]> GetBlocksByHash(IProcessControl processControl, long target, List<byte[]> blocks, ProgressHandler progressHandler)
        {
            // Counts each hash by content, because byte arrays otherwise compare by reference. It
            // keeps at most 30 hashes that occur more than once, most frequent first. For example,
            // A,B,A,C,A,B gives A:3, B:2, C:1; C is dropped and the result is A then B.
            var topPopularBlocks = blocks.Aggregate(new Dictionary<byte[], int>(new ByteArrayComparer()),
                (a, b) =>
                {
                    if (!a.ContainsKey(b))
                        a.Add(b, 1);
                    else
                        a[b]++;
                    return a;
                })
                .Where(p => p.Value > 1)
                .OrderByDescending(p => p.Value)
                .Take(30);

            // Slots are created with null only for those repeated hashes, and each slot is filled
            // on first read. The cache therefore holds at most 30 decoded blocks.
            var cache = new Dictionary<byte[], byte[]>(new ByteArrayComparer());
            foreach (var pair in topPopularBlocks)
            {
                cache.Add(pair.Key, null);
            }

            long count = 0;
            var bTarget = blocks.Count;

            using (var reader = new ContentFinder(Filesystem, BlockPath, CipherVersion))
            {
                var crypt = MainContainer.Resolve<ICryptoService>();

                // The index is built once per provider. Later calls skip this block and reuse
                // _blockRepo as it is.
                if (_blockRepo == null)
                {
                    //make sure there is a new folder and new repo
                    if (Filesystem.Directory.Exists(false, _blockRepoPath))
                    {
                        Filesystem.Directory.Delete(_blockRepoPath, true, true);
                    }
                    Filesystem.Directory.CreateDirectory(_blockRepoPath);
                    _blockRepo = new HashDataRepository(_blockRepoPath, crypt);
                    reader.InitialiseHashRepository(_blockRepo, crypt.HashLength);
                }

                // Processed starts at 0. Total is the number of requested hashes, with duplicates
                // counted.
                var eventArgs = new ProgressEventArgs("OnWriteProgress", Math.Min(count, bTarget), bTarget);

                foreach (var hash in blocks)
                {
                    byte[] buffer = null;
                    var isInCache = cache.ContainsKey(hash);
                    if (isInCache && (cache[hash] != null))
                    {
                        buffer = cache[hash];
                    }
                    else
                    {
                        if (!_blockRepo.Exists(hash))
                            throw new HashNotFoundException(string.Format("Block with hash {0} not found", hash.ToHex()));
                        // The stored value for the hash is handed to ContentFinder, which chooses
                        // a content reader that returns the block bytes.
                        var data = _blockRepo.GetDataValue(hash);
                        buffer = reader.GetContentReader(data).ReadContent(data);
                        if (isInCache)
                        {
                            cache[hash] = buffer;
                        }
                    }
                    if (progressHandler != null)
                    {
                        // count advances only when a handler is present. Processed is the number
                        // of hashes yielded so far, so the third of six hashes reports 3 of 6.
                        if (++count != 0)
                        {
                            eventArgs.Processed = Math.Min(count, bTarget);
                            progressHandler(this, eventArgs);
                        }
                    }

                    yield return buffer;
                }
            }
        }

        #region Overriden

        /// <summary>
        /// The UUID is registered in BackupData with the manual task id before the base class sends
        /// its report, and SaveData persists the list afterwards.
        /// </summary>
        public override void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime)
        {
            //add an uuid to the list
            var localuuid = new UuidData
            {
                Uuid = UUID,
                BeginTime = new DateTime(begintime),
                ReportType = reportType,
                TaskId = SharedConstants.ManualTaskId
            };
            BackupData.UUIDs.Add(UUID, localuuid);
            //rest is same as normal
            base.SendInitialReport(reportMethod, reportType, begintime);
            //save list
            SaveData();
        }

        /// <summary>
        /// Writes two files named after UUID under ReportPath: the end report as JSON, then a copy
        /// of reportStream. If either write fails, that file's partial copy is deleted and the
        /// exception is rethrown. A failure on the second file leaves the first file in place.
        /// HasRestoreReport is set only after both writes succeed, and it relies on the UUID entry
        /// that SendInitialReport added.
        /// </summary>
        public void SendRestorationReport(RestorationsInfo reportsInfo, Stream reportStream, ProgressHandler OnSendFile)
        {
            var endFile = string.Format("{0}\\{1}_Restore_EndReport", ReportPath, UUID);
            var endReport = new EndReport
            {
                UID = UUID,
                Actions = reportsInfo.GetEndReportActions().ToArray(),
                ClientDate = new DateTime(reportsInfo.EndTime),
                Result = (int)reportsInfo.Result
            };
            //save endreport
            try
            {
                var endreports = JsonConvert.SerializeObject(endReport);
                using (Stream fs = Filesystem.File.Create(endFile))
                {
                    using (var writer = new StreamWriter(fs))
                    {
                        writer.Write(endreports);
                    }
                }
            }
            catch (Exception)
            {
                Logger.Error(
                    string.Format(
                        "Cannot save EndReport {0}" +
                        " for saveset id {1}", endFile, SavesetElement.Id));
                if (Filesystem.File.Exists(false, endFile))
                {
                    Filesystem.File.Delete(endFile);
                }
                throw;
            }
            //save restorereport
            var reportFile = string.Format("{0}\\{1}_Restore_Report", ReportPath, UUID);
            try
            {
                using (Stream fs = Filesystem.File.Create(reportFile))
                {
                    // The stream is rewound so the whole report is copied even if the caller left
                    // the position at the end, which requires a seekable stream. The copy is done
                    // in 32 KB chunks.
                    reportStream.Seek(0, SeekOrigin.Begin);
                    reportStream.CopyTo(fs, 32768);
                }
            }
            catch (Exception)
            {
                Logger.Error(
                    string.Format(
                        "Cannot save Restore Report {0} " +
                        "for saveset id {1}",
                        reportFile, SavesetElement.Id));
                if (Filesystem.File.Exists(false, reportFile))
                {
                    Filesystem.File.Delete(reportFile);
                }
                throw;
            }
            //and save uuid
            BackupData.UUIDs[UUID].HasRestoreReport = true;
            SaveData();
        }

        /// <summary>
        /// The index is disposed before its folder is deleted, so its files are closed first. The
        /// next GetBlocksByHash then builds a fresh index. The base cleanup runs last.
        /// </summary>
        public override void FinalizeOperation()
        {
            if (_blockRepo != null)
            {
                _blockRepo.Dispose();
                _blockRepo = null;

                if (Filesystem.Directory.Exists(false, _blockRepoPath))
                {
                    Filesystem.Directory.Delete(_blockRepoPath, true, true);
                }
            }
            base.FinalizeOperation();
        }

        /// <summary>
        /// This operation is not supported for this provider and always throws.
        /// </summary>
        public void EndOfflineRestore(long demandId)
        {
            throw new InvalidOperationException("EndOfflineRestore called in disconnected mode");
        }

        #endregion
    }
}
