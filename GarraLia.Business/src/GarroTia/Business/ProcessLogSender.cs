/*
 * Copies all log output of one backup or restore run into its own temporary log file, then zips
 * and sends that file through a comm provider and deletes it. Start must run first: it stores the
 * operation and save set used in Stop's closing line and attaches the file appender to the root
 * logger. Stop writes the end banner, sends the file, detaches the appender, then closes and
 * deletes the file. FileSystem and TimeService are filled by Unity property injection.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using GarroTia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarraLia.ServiceCommon.SystemIO;
using GarroTia.RemotingSharedLib.Service;
using Microsoft.Practices.Unity;

namespace GarroTia.Business
{
    internal class ProcessLogSender
    {
        private readonly ILog _logger = LogManager.GetLogger("ProcessLogSender");
        /// <summary>
        /// Temporary appender added in Start; Stop only detaches and deletes it when it is set.
        /// </summary>
        private FileAppender _fileAppender;
        private OperationType _operation;
        private SaveSetElement _saveSet;
        [Dependency]
        public IFileSystem FileSystem { get; set; }
        [Dependency]
        public ITimeService TimeService { get; set; }
        public void Start(OperationType operation, SaveSetElement saveSet, Version softwareVersion, SynchroParameters backupParameters = null)
        {
            _operation = operation;
            _saveSet = saveSet;
            var mainAppender = GetMainAppender();
            // The file name in the temp folder comes from the local time to the second, with
            // dashes between the time parts because colons are not allowed in Windows file names.
            var logFile = Path.Combine(Path.GetTempPath(), string.Format("logfile_{0:yyyy-MM-dd HH-mm-ss}.txt", TimeService.Now));
            _fileAppender = new FileAppender
            {
                Name = "BackupAppender",
                Encoding = mainAppender != null ? mainAppender.Encoding : System.Text.Encoding.UTF8,
                File = logFile
            };
            _logger.InfoFormat("Backup log file {0}", logFile);
            var layout = new PatternLayout { ConversionPattern = "%d [%t] %-5p %c - %m%n" };
            // log4net applies layout and appender settings only after ActivateOptions, so both
            // calls must follow the property assignments and come before AddAppender.
            layout.ActivateOptions();
            _fileAppender.Layout = layout;
            _fileAppender.ActivateOptions();
            ((Hierarchy)LogManager.GetRepository()).Root.AddAppender(_fileAppender);

            _logger.Info("*******************************************");
            _logger.Info(string.Format("Starting {0} {1} for saveset '{2}' ({3}) (GarroTia v{4})", (backupParameters?.ScheduleInfo == null ? "manual" : $"scheduled task {backupParameters?.ScheduleInfo?.TaskId}"), operation, _saveSet.Name, _saveSet.Id, softwareVersion));
        }
        public void Stop(ReportResult result, string tempFolder, ICommProvider provider)
        {
            _logger.InfoFormat("End of {0} for saveset '{1}' ({2}), result is {3}", _operation, _saveSet.Name, _saveSet.Id, result);
            _logger.Info("*******************************************");

            // Sending happens while the appender is still attached, so the end banner just written
            // is part of the sent file.
            SendLog(tempFolder, provider);

            if (_fileAppender != null)
            {
                // The path is read before Close so the file can still be deleted afterwards.
                var tempFile = _fileAppender.File;
                ((Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(_fileAppender);
                // Close or delete failures are only logged, so cleanup never makes Stop throw.
                try
                {
                    _fileAppender.Close();
                    File.Delete(tempFile);
                }
                catch (Exception ex)
                {
                    _logger.Error(string.Format("Cannot delete temp log file {0}", tempFile), ex);
                }
            }
        }
        private FileAppender GetMainAppender()
        {
            return ((Hierarchy)LogManager.GetRepository()).GetAppenders().FirstOrDefault(a => a is FileAppender) as FileAppender;
        }
        private void SendLog(string tempFolder, ICommProvider provider)
        {
            try
            {
                var logFile = _fileAppender.File;
                // ReadWrite sharing is needed because the appender still holds the file open for
                // writing while it is read here.
                using (Stream source = FileSystem.File.Open(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (Stream stream = FileSystem.CreateZipStream(source, logFile, tempFolder, TimeService.UtcNow))
                {
                    provider.SendLog(stream);
                }
                _logger.InfoFormat("Application log sent to server");
            }
            catch (Exception ex)
            {
                // Any failure to open, zip or send ends as a warning, and Stop continues with
                // cleanup, so the temp file is still removed.
                _logger.Warn("Cannot sending log file", ex);
            }
        }
    }
}
