/*
 * Installs a software update. It records the install state in configuration, removes and kills any
 * earlier updater, downloads the new updater to a temp file and starts it. It then waits for the
 * service to be told to stop. Stop events reported through IProcessControl end the wait as a
 * success. A timeout or any other failure terminates the started installer, and the failure is
 * rethrown when a client is attached; without a client DoInstall returns false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Services;
using GarraLia.Utils.Threading;
using Unity;

namespace GarraLia.ProcessToolbox.Modules
{
    public class UpdateManager
    {
        public const string UpdaterName = "UpdateManager_GarraLia";

        #region Dependencies
        [Dependency]
        public IHttpProtocolProvider HttpProtocolProvider { get; set; }

        [Dependency]
        public IProgressEvent ProgressEvent { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IServicePlatformFactory PlatformFactory { get; set; }
        #endregion

        #region Properties

        /// <summary>
        /// Each read calls CheckForUpdates again; nothing is cached.
        /// </summary>
        public UpdateInfo UpdateLevel
        {
            get { return HttpProtocolProvider.CheckForUpdates(); }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns true only when the installer was resumed and a stop request came before the
        /// timeout. It returns false when the launcher could not be created, or when a failure
        /// happens with no client attached. With a client, failures raise a cancel-update event and
        /// are rethrown.
        /// </summary>
        public bool DoInstall(IMessage client, TimeSpan timeout, SoftwareInstallMethod method, IProcessControl processControl = null)
        {
            ProcessLauncher launcher = null;
            // The path is fixed: the common application data folder, then GarraLia, Temp and the
            // updater name with an .exe extension.
            var tempFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                            "GarraLia", "Temp", UpdaterName + ".exe");
            try
            {
                Log.Info("Update detected on server");
                SetSoftwareInstallInfos(method);
                ProgressHandler progressHandler = null;
                if (client != null)
                {
                    progressHandler = client.RaiseUpdateProgress;
                }

                DeleteOldUpdater(tempFilePath);
                DownloadUpdater(progressHandler, tempFilePath);

                // The default instance gets only /S. A named instance also gets -I="name".
                var parameters = GarroTiaInstance.IsDefaultInstance
                                     ? "/S"
                                     : "/S -I=\"" + GarroTiaInstance.Name + "\"";
                launcher = ProcessLauncher.Create(tempFilePath, parameters);
                if (launcher != null)
                {
                    Log.Info("Installeur process identifier {0} (parameters {1})", launcher.ProcessId,
                             parameters);
                    try
                    {
                        // The client is told the installer's process id before it resumes. Any
                        // failure there is swallowed so the install still goes ahead.
                        if (client != null)
                            client.RaiseMessageEvent(new MessageEventArgs { MessageType = MessageEventType.MoveToGarraLiaService, 
                                                                            Message = launcher.ProcessId.ToString() });
                    }
                    catch
                    {
                    } // do not block the installer if no client is started
                    // lancer l'installeur et attendre un arrêt du serveur (l'installeur doit arrêter le serveur)
                    launcher.Resume();
                    // Returns only through a stop request. A timeout throws, and the catch below
                    // then terminates the installer.
                    WaitForUpdate(timeout, processControl);
                    Log.Info("Installer has started, service will stop");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Cannot install update");
                // Set only after ProcessLauncher.Create succeeded, so a failure during the
                // download or delete steps has no process to terminate.
                if (launcher != null)
                {
                    launcher.Terminate();
                }
                if (client != null)
                {
                    ProgressEvent.RaiseCancelUpdate();
                    throw;
                }
            }
            return false;
        }

        public void Cancel()
        {
        }
        #endregion

        #region private methods

        private LocalizedStrings Strings { get { return LocalizedStrings.Instance; } }

        /// <summary>
        /// Writes the operation, method, InProgress state and from and to versions into
        /// configuration before anything is downloaded. The from version joins version, revision
        /// and build with dots, and the to version comes from a fresh update check.
        /// </summary>
        private void SetSoftwareInstallInfos(SoftwareInstallMethod method)
        {
            // demander à mettre à jour les infos système
            var soft = new SoftwareInstallInfo
                           {
                               Operation = SoftwareInstallOperation.Install,
                               Method = method,
                               Result = SoftwareInstallState.InProgress,
                               VersionFrom = SoftwareInfo.SoftwareVersion + "." + SoftwareInfo.SoftwareRevision + "." + SoftwareInfo.SoftwareBuild,
                               VersionTo = UpdateLevel.Version
                           };
            PlatformFactory.Configuration.SetKeyValue("SoftwareInstallState", (int)soft.Result);
            PlatformFactory.Configuration.SetKeyValue("SoftwareInstallMethod", (int)soft.Method);
            PlatformFactory.Configuration.SetKeyValue("SoftwareInstallOperation", (int)soft.Operation);
            PlatformFactory.Configuration.SetKeyValue("SoftwareInstallVersionFrom", soft.VersionFrom);
            PlatformFactory.Configuration.SetKeyValue("SoftwareInstallVersionTo", soft.VersionTo);
        }

        /// <summary>
        /// Runs only when the temp file exists. It kills the first running process whose name
        /// equals UpdaterName, ignoring case, then deletes the file. Errors are logged and not
        /// thrown, so the download still goes ahead.
        /// </summary>
        private void DeleteOldUpdater(string tempFilePath)
        {
            // supprimer le temporaire s'il existe
            try
            {
                if (File.Exists(tempFilePath))
                {
                    Process.GetProcesses().FirstOrDefault(p =>
                        string.Compare(p.ProcessName, UpdaterName, StringComparison.OrdinalIgnoreCase) == 0)?.Kill();
                    File.Delete(tempFilePath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't delete old installer");
            }
        }

        /// <summary>
        /// The handler, when present, is passed to the HTTP provider for progress reports. The
        /// transfer-ended event fires only after the copy completes without throwing.
        /// </summary>
        private void DownloadUpdater(ProgressHandler progressHandler, string tempFilePath)
        {
            // ecrire dans le temporaire
            ProgressEvent.RaiseMessage(Strings.downloading_update, true);

            using (var destStream = new FileStream(tempFilePath, FileMode.OpenOrCreate, FileAccess.Write))
            using (var srcStream = HttpProtocolProvider.GetUpdate(progressHandler))
            {
                // Copies through a 2 * 1024 = 2048-byte buffer.
                srcStream.CopyTo(destStream, 2 * 1024);
            }

            ProgressEvent.RaiseTransferEnded();
        }

        /// <summary>
        /// Checks stop events about once a second until the timeout has passed. With a null
        /// processControl nothing can end the loop early, so for example a 5-minute timeout always
        /// ends in TimeoutException after about 300 one-second sleeps.
        /// </summary>
        private void WaitForUpdate(TimeSpan timeout, IProcessControl processControl)
        {
            var timeoutStart = DateTime.Now;
            Log.Warn("Attendre que l'installeur demande l'arrêt du service...");
            try
            {
                while (DateTime.Now - timeoutStart < timeout)
                {
                    processControl?.CheckStopEvents(0);
                    Thread.Sleep(1000);
                }
                Log.Warn("Installation has timeout");
                throw new TimeoutException("Installation has timeout");
            }
            catch (OperationCanceledException)
            {
                // An OperationCanceledException from CheckStopEvents is taken as the installer
                // asking the service to stop, and the method returns normally.
                Log.Warn("Arrêt demandé");
            }
        }

        #endregion
    }
}
