/*
 * Tracks temporary files that external processes have open, deletes each file once its process
 * exits, and raises FileChanged when the file system reports a change or rename on a tracked path.
 * The constructor starts a background thread that waits on an exit event, a refresh event and each
 * tracked process's handle. The watched list is shared between that thread and the
 * FileSystemWatcher callback, and both guard it by locking the list itself. If a process exits
 * within a second of its entry being created, the thread looks for a running process with the same
 * executable and follows that one instead of deleting the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.Utils.Threading;
using log4net;
using Microsoft.Win32.SafeHandles;

namespace GarroTia.RemotingServer
{
    /// <summary>
    /// Holds one tracked file and its process. ElapsedTime is measured from construction, using
    /// TimeService.UtcNow.
    /// </summary>
    internal class FileEventArgs : EventArgs
    {
        private int _processId;
        private readonly DateTime _creationTime;

        public long ParentId { get; set; }
        public string FullPath { get; set; }
        public Process Process { get; private set; }
        public string ProcessName { get; set; }
        public WaitHandle WaitHandle { get; private set; }
        public TimeSpan ElapsedTime { get { return TimeService.UtcNow - _creationTime; } }

        public int ProcessId
        {
            get { return _processId; }
            // Setting the id looks up the live process, and that lookup throws if no such process
            // is running. The handle is wrapped with ownsHandle false, so the Process object keeps
            // ownership of it.
            set
            {
                _processId = value;
                Process = Process.GetProcessById(_processId);
                WaitHandle = new ProcessWaitHandle(new SafeWaitHandle(Process.Handle, false));
            }
        }

        public FileEventArgs()
        {
            _creationTime = TimeService.UtcNow;
        }
    }

    /// <summary>
    /// Detect external process closing any file that we provided and removing it if needed
    /// </summary>
    internal class FileEditWatcher : IDisposable
    {
        private readonly List<FileEventArgs> _watchedList;
        private readonly ManualResetEvent _exitEvent;
        private readonly AutoResetEvent _refreshEvent;
        private readonly string _tempPath;
        public event EventHandler<FileEventArgs> FileChanged;
        private readonly ILog _logger = LogManager.GetLogger("FileEventArgs");

        public FileEditWatcher(string tempPath)
        {
            // Only the top level of tempPath is watched. For renames the handler matches on the
            // new path.
            var fileWatcher = new FileSystemWatcher(tempPath) { EnableRaisingEvents = true, IncludeSubdirectories = false };
            fileWatcher.Changed += FileWatcherChanged;
            fileWatcher.Renamed += FileWatcherChanged;

            _watchedList = new List<FileEventArgs>();
            _tempPath = tempPath;

            _exitEvent = new ManualResetEvent(false);
            _refreshEvent = new AutoResetEvent(false); //auto reset will switch back to non signaled after every wait that was satisfied

            var processThreadRoutine = new Thread(ProcessExitThread);
            processThreadRoutine.Start();
        }

        private void FileWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // The list is read here under the same lock that the exit thread holds, on the
            // FileSystemWatcher's thread.
            FileEventArgs fileArgs;
            lock (_watchedList)
            {
                // The match ignores case and takes the first tracked entry for the path. The event
                // is raised after the lock is released, so subscribers do not block the exit
                // thread.
                fileArgs = _watchedList.FirstOrDefault(f => string.Compare(f.FullPath, e.FullPath, StringComparison.OrdinalIgnoreCase) == 0);
            }
            if (fileArgs != null && FileChanged != null)
            {
                FileChanged(this, fileArgs);
            }
        }

        private void ProcessExitThread()
        {
            var exit = false;
            while (!exit)
            {
                WaitHandle[] waitHandles;
                lock (_watchedList)
                {
                    // The handles are copied into an array under the lock. Changes made to the
                    // list afterwards are only seen after the refresh event fires or a tracked
                    // handle is signaled.
                    waitHandles = GetWaitHandle().ToArray();
                }

                // WaitAny reports the lowest signaled index. The exit event is slot 0, so it wins
                // over every other handle.
                var index = WaitHandle.WaitAny(waitHandles);
                var signaledHandle = waitHandles[index];

                if (signaledHandle == _exitEvent) // user asked to exit
                {
                    exit = true;
                }
                else if (signaledHandle == _refreshEvent) //signal to refresh our handles
                {
                    // Loops back so the handle array is rebuilt from the current list.
                    continue;
                }
                else // we found our handle
                {
                    lock (_watchedList)
                    {
                        // Copied to an array first because matching entries are removed from the
                        // list inside the loop.
                        var windowsToDelete = _watchedList.Where(w => w.WaitHandle == signaledHandle).ToArray();
                        foreach (var watchedWindow in windowsToDelete)
                        {
                            if (watchedWindow == null)
                                continue;

                            // For example, if the entry is 0.4 seconds old and another process
                            // with the same executable path is running, the entry is moved to that
                            // process. If no such process exists, the entry is dropped and its
                            // file deleted.
                            var redirection = CheckProcessRedirection(watchedWindow);
                            if (redirection == null) // doesn't look like redirection, cleanup
                            {
                                _watchedList.Remove(watchedWindow);
                                try
                                {
                                    File.Delete(watchedWindow.FullPath);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(string.Format("Cannot delete temp file {0}", watchedWindow.FullPath), ex);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The setter replaces WaitHandle, and the next loop pass waits
                                    // on it. If it throws, the entry is treated as closed.
                                    watchedWindow.ProcessId = redirection.Value;
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(string.Format("Cannot follow redirected process #{0}", redirection.Value), ex);
                                    _watchedList.Remove(watchedWindow);
                                    try
                                    {
                                        File.Delete(watchedWindow.FullPath);
                                    }
                                    catch (Exception deleteEx)
                                    {
                                        _logger.Error(string.Format("Cannot delete temp file {0}", watchedWindow.FullPath), deleteEx);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private int? CheckProcessRedirection(FileEventArgs watchedFile)
        {
            // Example: an entry 0.5 seconds old is checked for redirection, but one 3 seconds old
            // returns null and its file gets deleted.
            if (watchedFile.ElapsedTime < TimeSpan.FromSeconds(1))
            {
                //look for a running process started from the same executable
                var redirectedProcess = Process.GetProcesses().FirstOrDefault(p => string.Compare(GetProcessFileName(p), watchedFile.ProcessName, StringComparison.OrdinalIgnoreCase) == 0);
                if (redirectedProcess != null) _logger.InfoFormat("Open file redirection from process #{0} to #{1}", watchedFile.ProcessId, redirectedProcess.Id);
                return redirectedProcess != null ? redirectedProcess.Id : new int?();
            }
            return null;
        }

        private IEnumerable<WaitHandle> GetWaitHandle()
        {
            yield return _exitEvent;
            yield return _refreshEvent;
            foreach (var file in _watchedList)
            {
                yield return file.WaitHandle;
            }
        }

        private string GetProcessFileName(Process process)
        {
            try
            {
                // Reading MainModule throws for processes that cannot be inspected. Returning
                // empty makes them never match a non-empty ProcessName.
                return process.MainModule.FileName;
            }
            catch
            {
                return string.Empty;
            }
        }

        public void Dispose()
        {
            // Only signals the thread. It leaves the loop at its next WaitAny, after finishing any
            // pass already in progress.
            _exitEvent.Set();
        }
    }
}
