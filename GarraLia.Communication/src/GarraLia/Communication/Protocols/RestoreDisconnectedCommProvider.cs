/*
 * Restores from a local backup set without a server. Blocks are looked up in a hash repository
 * under the temp folder, read from content files through a ContentFinder, then decrypted and
 * decompressed. Reports are written as files under ReportPath and recorded in BackupData. The
 * repository is opened on the first GetBlocksByHash call and torn down in FinalizeOperation, which
 * also deletes its temp directory. SendInitialReport registers the UUID in BackupData, and
 * SendRestorationReport later looks that entry up to mark it.
 */
using NLog;
using GarraLia.Communication.BackupLocal;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.Utils;
using GarraLia.Utils.Extensions.Core;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GarraLia.Communication.Protocols
{
    public class RestoreDisconnectedCommProvider : DisconnectedCommProvider, IRestoreCommProvider
    {
        public RestoreDisconnectedCommProvider(SaveSetElement savesetElement, IUnityContainer container, string path)
            : base(savesetElement, container, path, false, false) {
            _logger = LogManager.GetCurrentClassLogger();
            // The same TempFolder/content path serves as the block index of
            // RestoreOfflineCommProvider.
            _blockRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "content");
            _blockContentFinder = new ContentFinder(Filesystem, BlockPath, CipherVersion);

            _crypto = MainContainer.Resolve<ICryptoService>();
        }

        /// <summary>
        /// Progress is counted in blocks against blocks.Count, not in bytes.
        /// </summary>
        public IEnumerable<byte[]> GetBlocksByHash(IProcessControl processControl, long target, List<byte[]> blocks, ProgressHandler progressHandler)
        {
            long count = 0, bTarget = blocks.Count;
            // On the first call a leftover index directory is deleted, recreated and opened, then
            // handed to the finder together with the hash length.
            if ( _blockRepo == null ) {
                if ( Filesystem.Directory.Exists(false, _blockRepoPath) ) {
                    Filesystem.Directory.Delete(_blockRepoPath, true, true);
                }

                Filesystem.Directory.CreateDirectory(_blockRepoPath);
                _blockRepo = MainContainer.Resolve<BackupLocalHelper>().OpenHashRepository(_blockRepoPath, _crypto);
                _blockContentFinder.InitialiseHashRepository(_blockRepo, _crypto.HashLength);
            }

            var eventArgs = new ProgressEventArgs(
                "OnWriteProgress", 
                Math.Min(count, bTarget), 
                bTarget);
            foreach ( byte[] hash in blocks ) {
                byte[] decrypt = null;
                // Compares array references, not contents, so the cached block is reused only when
                // the same array instance follows itself in the list; equal but distinct arrays
                // are decoded again. The cache lives in fields, so it carries across calls.
                if ( _lastBlocHash != hash ) {
                    if ( _blockRepo.Exists(hash) ) {
                        try {
                            IHeaderIndexData data = _blockRepo.GetDataValue(hash);
                            HeaderContentReader contentReader = _blockContentFinder.GetContentReader(data);
                            decrypt = _crypto.DecryptAndDecompress(contentReader.ReadContent(data), hash);
                        } catch ( Exception ex ) {
                            // A failed block is logged and yields null, and enumeration goes on
                            // with the next hash.
                            _logger.Error(ex, "Error in Block " + hash.ToHexString());
                        }
                    } else {
                         _logger.Error("Error Block " + hash.ToHexString() + " not found!");
                    }
                    // A null result is cached too, so a repeated failing hash is not retried.
                    _lastBlocHash = hash;
                    _lastBlock = decrypt;
                } else {
                    decrypt = _lastBlock;
                }

                // Because && short-circuits, count grows only when a handler is given; it is never
                // zero after the increment.
                if ( progressHandler != null && ++count != 0 ) {
                    eventArgs.Processed = Math.Min(count, bTarget);
                    progressHandler(eventArgs);
                }

                yield return decrypt;
            }
        }

        /// <summary>
        /// The UUID entry has to exist before SendRestorationReport, which indexes BackupData.UUIDs
        /// by it; SaveData persists it after the base report.
        /// </summary>
        public override void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime)
        {
            var uuidData = new UuidData {
                Uuid = UUID, 
                BeginTime = new DateTime(begintime), 
                ReportType = reportType, 
                TaskId = SharedConstants.ManualTaskId
            };
            BackupData.UUIDs.Add(UUID, uuidData);

            base.SendInitialReport(reportMethod, reportType, begintime);
            SaveData();
        }

        /// <summary>
        /// Writes the end report as JSON, then copies the raw report. If a step fails, its partial
        /// file is deleted and the exception is rethrown through CheckGetException.
        /// HasRestoreReport is set only after both files are written.
        /// </summary>
        public void SendRestorationReport(RestorationsInfo reportsInfo, Stream reportStream, ProgressHandler OnSendFile)
        {
            // Save End Report
            string endpath = Filesystem.Path.Combine(ReportPath, UUID + "_Restore_EndReport");
            var endData = new EndReport
            {
                UID = UUID,
                Actions = reportsInfo.GetEndReportActions().ToArray(),
                ClientDate = new DateTime(reportsInfo.EndTime),
                Result = (int)reportsInfo.Result
            };
            try {
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(endData);
                
                using ( Stream endReportfs = Filesystem.File.Create(endpath) )
                using ( StreamWriter endReportSw = new StreamWriter(endReportfs) ) {
                    endReportSw.Write(json);
                }
            } catch ( Exception ex ) {
                _logger.Error(ex, $"Cannot save EndReport {endpath} for saveset id {SavesetElement.Id}");
                if ( Filesystem.File.Exists(false, endpath) ) { Filesystem.File.Delete(endpath); }
                throw CheckGetException(ex);
            }

            // Save Restore Report
            string reportpath = Filesystem.Path.Combine(ReportPath, UUID + "_Restore_Report");
            try {
                using ( Stream fs = Filesystem.File.Create(reportpath) ) {
                    // The stream must be seekable; it is copied from its start whatever its
                    // current position.
                    reportStream.Seek(0, SeekOrigin.Begin);
                    reportStream.CopyTo(fs, 32768);
                }
            } catch ( Exception ex ) {
                _logger.Error(ex, $"Cannot save Restore Report {reportpath} for saveset id {SavesetElement.Id}" );
                if ( Filesystem.File.Exists(false, reportpath) ) { Filesystem.File.Delete(reportpath); }
                throw CheckGetException(ex);
            }

            BackupData.UUIDs[UUID].HasRestoreReport = true;
            SaveData();
        }

        /// <summary>
        /// Disposes the block index and its finder and removes the temp index directory before the
        /// base class finalizes.
        /// </summary>
        public override void FinalizeOperation(IProcessControl processControl)
        {
            _blockRepo?.Dispose();
            _blockRepo = null;

            _blockContentFinder?.Dispose();
            _blockContentFinder = null;

            if ( Filesystem.Directory.Exists(false, _blockRepoPath) )
            {
                Filesystem.Directory.Delete(_blockRepoPath, true, true);
            }

            base.FinalizeOperation(processControl);
        }

        /// <summary>
        /// Offline restore demands cannot be ended in disconnected mode.
        /// </summary>
        public void EndOfflineRestore(long demandId)
        {
            throw new InvalidOperationException("EndOfflineRestore called in disconnected mode");
        }


        private readonly string _blockRepoPath;
        private ContentFinder _blockContentFinder;
        private readonly ICryptoService _crypto;
        private IHashDataRepository<IHeaderIndexData> _blockRepo;
        /// <summary>
        /// Hash and result of the last decoded block, used to skip decoding when the same array
        /// repeats.
        /// </summary>
        private byte[] _lastBlocHash;
        private byte[] _lastBlock;
    }
}
