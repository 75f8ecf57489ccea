/*
 * Sends backup and restoration reports to the server and raises progress events. ReportSender
 * sends the initial report at the start and the error report. RestorationReportSender adds the
 * restore steps: FillRestoreReport computes scan counts and raises scan progress, and
 * SendRestorationReport prunes the local report database, compresses its file and uploads it,
 * forwarding transfer progress through a throttled handler.
 */
#region

using System;
using System.IO;
using NLog;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.RemotingSharedLib.Business;
using ResolveInfo = Unity.DependencyAttribute;

#endregion

namespace GarraLia.ProcessToolbox.Modules
{
    public class ReportSender
    {
        #region Service Injection

        [ResolveInfo]
        public ILogger Log { get; set; }

        [ResolveInfo]
        public ICommProvider CommunicationTransport { get; set; }

        [ResolveInfo]
        public IProgressEvent ProgressHelper { get; set; }

        [ResolveInfo]
        public ISaveSetRepository SaveSetRepository { get; set; }

        [ResolveInfo]
        public ICountingService CountingService { get; set; }

        [ResolveInfo]
        public IFileSystem FileSystem { get; set; }

        [ResolveInfo]
        public ReportInfo ReportsInfo { get; set; }

        #endregion Service Injection

        internal LocalizedStrings Strings
        {
            get { return LocalizedStrings.Instance; }
        }

        /// <summary>
        /// Virtual so the restoration sender can override it with its own handler list.
        /// </summary>
        public virtual event ProgressHandler OnSendFile;

        /// <summary>
        /// Failures are logged and rethrown, so the caller sees that the initial report was not
        /// sent.
        /// </summary>
        public void SendFirstReportPart()
        {
            try
            {
                Log.Info("Sending initial report...");
                CommunicationTransport.SendInitialReport((ReportMethod)ReportsInfo.BackupMethod, ReportsInfo.Type, ReportsInfo.BeginTime);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while sending initial report!");
                throw;
            };
        }

        public void SendErrorReport()
        {
            ProgressHelper.RaiseNewStep(ProgressSteps.SendResults);
            Log.Info("Sending error report");
            // Sends the whole ReportsInfo, with null as the second argument.
            CommunicationTransport.SendErrorReport(ReportsInfo, null);
        }
    }

    public class RestorationReportSender : ReportSender
    {
        /// <summary>
        /// Overrides the base event; handlers added here go to this class's own list, which
        /// SendRestorationReport passes to the transport.
        /// </summary>
        public override event ProgressHandler OnSendFile;

        [ResolveInfo]
        public RestorationsInfo RestorationsInfo { get; set; }

        [ResolveInfo]
        public RestoreParameters Parameters { get; set; }

        [ResolveInfo]
        public IServiceReportItemsRepository ReportItemsRepository { get; set; }

        /// <summary>
        /// Order matters: prune inside a transaction and commit, vacuum, close the session, then
        /// open the file read-only, zip it and send it. Errors are logged, not rethrown, unlike the
        /// initial report. The finally removes FullReportProgress so repeated calls do not stack
        /// handlers.
        /// </summary>
        public void SendRestorationReport()
        {
            ProgressHelper.RaiseNewStep(ProgressSteps.SendResults);
            Log.Info("Sending final restoration report");
            OnSendFile += FullReportProgress;
            try
            {
                // Both removals run in one transaction, committed once.
                using (var ts = ReportItemsRepository.CreateDbTransaction())
                {
                    // Delete unprocessed files entries
                    ReportItemsRepository.RemoveUnprocessedFiles(ts.Transaction);
                    // Remove empty folders
                    ReportItemsRepository.RemoveAllEmptyFoldersGroupsDiskPacksAndDisks(true, ts.Transaction);
                    ts.Commit();
                }
                // Vacuum runs after the commit, and the session is closed before the file is
                // opened below.
                ReportItemsRepository.VacuumDatabase();
                ReportItemsRepository.CloseSession();

                var databaseFile = SaveSetRepository.WorkingReportFilename;
                using (var tmpStream = FileSystem.File.Open(databaseFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Rewinds so the zip stream starts from the first byte of the database file.
                    tmpStream.Position = 0;
                    using (
                        var responseStream = FileSystem.CreateZipStream(tmpStream, databaseFile,
                            Parameters.TempFolder, FileSystem.File.GetLastWriteTimeUtc(databaseFile)))
                    {
                        // Uses the transport from Parameters, not the injected
                        // CommunicationTransport.
                        Parameters.CommunicationTransport.SendRestorationReport(
                            RestorationsInfo, responseStream, OnSendFile);
                        Log.Info("Restoration Report sent to server");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Report {0} could not be sent", RestorationsInfo.UUID);
            }
            finally
            {
                OnSendFile -= FullReportProgress;
            }
        }

        /// <summary>
        /// The counting service writes the counts into RestorationsInfo before they are logged and
        /// raised; the scan result casts the file counts to int.
        /// </summary>
        public void FillRestoreReport()
        {
            Log.Info("Sending scan report (part 1)");
            CountingService.FillReport(RestorationsInfo);
            Log.Info("Scan report : {0} scanned, {1} to transfer, {2} bytes to transfer",
                RestorationsInfo.FilesScanned, RestorationsInfo.FilesToTransfer, RestorationsInfo.BytesToTransfer);
            // Raises scan progress with an empty path and the scanned count.
            ProgressHelper.RaiseScanProgress(String.Empty, RestorationsInfo.FilesScanned, 0, 0);
            ProgressHelper.RaiseScanResult((int)RestorationsInfo.FilesScanned,
                (int)RestorationsInfo.FilesToTransfer,
                RestorationsInfo.BytesToTransfer);
        }

        /// <summary>
        /// Runs for each transfer progress event; it reaches the progress helper only when Throttle
        /// returns true.
        /// </summary>
        public void FullReportProgress(ProgressEventArgs e)
        {
            if (ProgressHelper.Throttle())
            {
                ProgressHelper.RaiseProgress(Strings.saveSet_Restore, e.Processed, e.Target);
            }
        }
    }
}
