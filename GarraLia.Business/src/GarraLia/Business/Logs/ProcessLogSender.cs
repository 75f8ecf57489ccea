/*
 * Captures the log output of one operation on a save set in a temporary UTF-8 file and, at the
 * end, can send that file zipped to a communication provider. Start must come before Stop: it sets
 * the operation, save set and log path that Stop reads. It also registers an NLog file target that
 * routes Debug to Fatal from every logger into that file. Stop writes a closing banner and sends
 * the file if a provider is given, then removes and disposes the target and deletes the file.
 */
using System;
using System.IO;
using System.Text;
using NLog;
using NLog.Layouts;
using NLog.Targets;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.Business.Logs
{
    internal class ProcessLogSender
    {
        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        private Target _fileAppender;

        private OperationType _operation;
        private SaveSetElement _saveSet;
        protected string TargetName { get; } = "ProcessLogger";
        protected string LogFile { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public ITimeService TimeService { get; set; }

        public void Start(OperationType operation, SaveSetElement saveSet, Version softwareVersion, SynchroParameters backupParameters = null)
        {
            _operation = operation;
            _saveSet = saveSet;

            // The file name carries the local time to the second, so two runs started within the
            // same second share one path.
            LogFile = Path.Combine(Path.GetTempPath(), $"logfile_{TimeService.Now:yyyy-MM-dd HH-mm-ss}.txt");
            var layout = new SimpleLayout("${longdate} ${level:upperCase=true} ${logger} - ${message} ${exception:format=ToString}");
            _fileAppender = new FileTarget
            {
                Name = TargetName,
                Encoding = Encoding.UTF8,
                FileName = LogFile,
                Layout = layout
            };

            _logger.Info("Backup log file {0}", LogFile);
            LogManager.Configuration.AddTarget(_fileAppender);
            LogManager.Configuration.AddRule(LogLevel.Debug, LogLevel.Fatal, TargetName, "*");
            // Loggers that already exist only start writing to the new target after this
            // reconfiguration.
            LogManager.ReconfigExistingLoggers();

            _logger.Info("*******************************************");
            _logger.Info($"Starting {(backupParameters?.ScheduleInfo != null ? $"scheduled task {backupParameters?.ScheduleInfo?.TaskId}" : "manual")} {operation} for saveset '{_saveSet.Name}' ({_saveSet.Id}) (GarroTia v{softwareVersion})");
        }

        public void Stop(ReportResult result, string tempFolder, ICommProvider provider)
        {
            _logger.Info("End of {0} for saveset '{1}' ({2}), result is {3}", _operation, _saveSet.Name, _saveSet.Id, result);
            _logger.Info("*******************************************");

            // Sending happens while the target is still registered, so the file still exists and
            // already holds the closing lines written above.
            if (provider != null)
                SendLog(tempFolder, provider);

            var targetObj = LogManager.Configuration.FindTargetByName(TargetName);
            // If the target is already gone, for example after a second Stop, the method returns
            // without deleting the file.
            if (targetObj == null)
                return;

            LogManager.Configuration.RemoveTarget(TargetName);
            targetObj.Dispose();

            try
            {
                File.Delete(LogFile);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot delete temp log file " + LogFile);
            }
        }

        private void SendLog(string tempFolder, ICommProvider provider)
        {
            try
            {
                // FileShare.ReadWrite lets the file be opened while the NLog target still holds it
                // open for writing.
                using (var stream = FileSystem.File.Open(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var zipWrapper = FileSystem.CreateZipStream(stream, LogFile, tempFolder, TimeService.UtcNow))
                    {
                        provider.SendLog(zipWrapper);
                    }
                }
                _logger.Info("Application log sent to server");
            }
            catch (Exception ex)
            {
                // A failed send only logs a warning, and Stop then continues with its cleanup.
                _logger.Warn(ex, "Cannot sending log file");
            }
        }
    }
}
