/*
 * Fills the injected backup statistics from the counting service, logs them, then pushes them to
 * progress listeners as a final scan-progress update followed by a scan result.
 */
using Unity;
using GarraLia.ServiceCommon.Reports;

namespace GarraLia.ProcessToolbox.Modules
{
    public class BackupReportSender : ReportSender
    {
        [Dependency]
        public BackupsInfo BackupInfo { get; set; }

        public void FillBackupReport()
        {
            Log.Info("Sending scan report (part 1)");

            // This must run first, because the log line and both progress events below read the
            // counters it fills.
            CountingService.FillReport(BackupInfo);

            Log.Info("Scan report : {0} scanned, {1} new, {2} modified, {3} to transfer, {4} bytes to transfer",
                BackupInfo.FilesScanned, BackupInfo.FilesNew, BackupInfo.FilesModified, BackupInfo.FilesToTransfer,
                BackupInfo.BytesToTransfer);

            ProgressHelper.RaiseScanProgress(string.Empty, BackupInfo.FilesScanned, BackupInfo.FilesModified, BackupInfo.FilesNew);
            // The file counts are cast explicitly to int for the scan result, while the byte total
            // is passed without a cast.
            ProgressHelper.RaiseScanResult((int)BackupInfo.FilesScanned, (int)BackupInfo.FilesToTransfer, BackupInfo.BytesToTransfer);
        }

    }
}
