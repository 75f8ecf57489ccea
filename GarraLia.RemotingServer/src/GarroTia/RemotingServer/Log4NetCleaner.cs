/*
 * Deletes old rolled log files that sit beside the log files of log4net's plain file appenders.
 * The constructor runs one cleanup straight away and then starts a timer that repeats it once a
 * day. Any file last written before "now minus maxRollingDays" is removed. Because the first
 * cleanup runs inside the constructor, log4net must already be configured when the object is
 * built, or construction throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Timers;
using GarroTia.RemotingSharedLib.Service;
using log4net;
using log4net.Appender;
using log4net.Repository;

namespace GarroTia.RemotingServer
{
    public class Log4NetCleaner : IDisposable
    {
        readonly ILog _logger;
        readonly int _maxRollingDays;
        Timer _timer;

        public Log4NetCleaner(int maxRollingDays)
        {
            _logger = LogManager.GetLogger("Log4NetCleaner");
            _maxRollingDays = maxRollingDays;

            // The interval is one day in milliseconds. AutoReset makes the timer fire every day
            // rather than only once.
            _timer = new Timer(TimeSpan.FromDays(1).TotalMilliseconds) { AutoReset = true, };
            _timer.Elapsed += TimerElapsed;

            //immediate
            CleanUp();

            _timer.Start();
        }

        void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            CleanUp();
        }

        void CleanUp()
        {
            // Cutoff for deletion: with maxRollingDays = 7, a file last written eight days ago is
            // deleted and one written six days ago is kept.
            var date = TimeService.Now.AddDays(-_maxRollingDays);
            // Only the first repository is examined; with none, NotSupportedException propagates,
            // including out of the constructor.
            ILoggerRepository repository = LogManager.GetAllRepositories().FirstOrDefault();
            if (repository == null)
                throw new NotSupportedException("Log4Net has not been configured yet.");

            // The comparison is on the exact type, so appenders of any FileAppender subclass are
            // not matched.
            foreach (FileAppender appender in repository.GetAppenders().Where(x => x.GetType() == typeof(FileAppender)).Cast<FileAppender>())
            {
                // The appender's file path is split: its folder is the search location and its
                // file name is the prefix for rolled copies.
                string logDirectory = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(appender.File);
                string logPrefix = Alphaleonis.Win32.Filesystem.Path.GetFileName(appender.File);

                CleanUp(logDirectory, logPrefix, date);
            }
        }

        void CleanUp(string logDirectory, string logPrefix, DateTime date)
        {
            if (string.IsNullOrEmpty(logDirectory) || string.IsNullOrEmpty(logPrefix)) return;
            var dirInfo = new Alphaleonis.Win32.Filesystem.DirectoryInfo(logDirectory);
            
            if (!dirInfo.Exists) return;

            // For example, prefix "server.log" gives the pattern "server.log*.*", which matches
            // rolled names such as "server.log.1".
            var fileInfos = dirInfo.GetFiles(string.Format("{0}*.*", logPrefix));

            if (fileInfos.Length == 0) return;

            foreach (var fileInfo in fileInfos)
            {
                // Skips the appender's current file, whose name equals the prefix exactly, so only
                // rolled copies can be deleted.
                if (string.Compare(fileInfo.Name, logPrefix, StringComparison.OrdinalIgnoreCase) == 0) continue;

                if (fileInfo.LastWriteTime < date)
                {
                    try
                    {
                        fileInfo.Delete();
                        _logger.InfoFormat("Remove oldest log file '{0}'", fileInfo.FullName);
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is only logged, so one locked file does not stop the
                        // remaining files from being checked.
                        _logger.WarnFormat("Cannot remove log file '{0}', {1}", fileInfo.FullName, ex.Message);
                    }
                }
            }
        }

        public void Dispose()
        {
            // Nulling the field makes a second Dispose call do nothing.
            if(_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
