/*
 * Runs one backup of a save set from start to end. It checks the connection and readiness,
 * registers the run's objects in a child Unity container, runs the server-side precondition checks
 * and then the scan, analyze, send and update pipeline. It then either commits the snapshot or
 * reports the failure, uploads logs and cleans up. Backup drives everything, and its helpers share
 * state through fields: mainly _backupsInfo (the report whose Result each stage sets or
 * overrides), _backupParameters, _processControl and the temporary log appender. Exceptions from
 * the main phase become a ReportResult through SetBackupState, after which post-backup reporting
 * still runs, and nested finally blocks release the shadow copy, close the session, log out and
 * remove the temporary logger. Cancel, Pause, Continue and CheckStopEvents may be called from
 * outside while Backup runs; they forward to the ProcessControl created during registration and do
 * nothing before it exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using GarroTia.Business;
using GarroTia.Localization;
using GarraLia.Logger;
using GarraLia.ProcessToolbox;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ProcessToolbox.WorkItems;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Information;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using log4net.Layout;
using log4net;
using Microsoft.Practices.Unity;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using GarroTia.IOSystem;
using GarroTia.IOSystem.Impersonation;

namespace GarroTia.Business
{
    using GarroTia.Utils.Extensions.Collections;
    using GarroTia.Utils.Extensions.Core;
    using GarroTia.Utils.IO;
    using Communication = GarroTia.RemotingSharedLib.Business.Communication;

    /// <summary>
    /// Class backup process.
    /// </summary>
    public class SaveSetBackupProcess : IProcessControl
    {
        #region variables

        /// <summary>
        /// HRESULT compared in GetReportResultFromException; it maps to a failure result there,
        /// not to SucceedEmptySnapshot.
        /// </summary>
        private const int DiskFullHResult = unchecked( (int)0x80070070 );

        /// <summary>
        /// Shortcut to the shared localized string table; in this class it supplies the message
        /// thrown when no offline backup directory was found.
        /// </summary>
        protected LocalizedStrings Strings
        {
            get { return LocalizedStrings.Instance; }
        }

        /// <summary>
        /// Created by RegisterUnityObjects from the run's container and registered back as
        /// IProcessControl. It stays null until then, which is why the pause, cancel and auto-stop
        /// members check it first.
        /// </summary>
        private ProcessControl _processControl;
        private readonly log4net.ILog _logger;
        private readonly IApplicationPreferences _appPreferences;
        private readonly BackupParameters _backupParameters;
        private readonly BackupsInfo _backupsInfo;
        private readonly IMessage _client;
        private readonly ICompressedFileFSFactory _compressedFileFSFactory;
        private readonly IHttpProtocolProvider _httpProtocolProvider;
        private readonly RetryCommunicationProviderProxy _retryProxy;
        private readonly IEnumerable<FileGroup> _fileGroups;
        private readonly ISaveSetPreferences _preferencesSaveSet;
        private readonly IProgressEvent _progressHelper;
        private readonly IUnityContainer _mainContainer;
        private readonly SaveSet _saveset;
        /// <summary>
        /// Fetched from the service locator during each run, so it can still be null in the outer
        /// finally of Backup if the run failed before that point.
        /// </summary>
        private IVssHelper _vssHelper;
        /// <summary>
        /// Set by Cancel and not reset anywhere in this class; once true, Backup skips the
        /// post-task shutdown and later Cancel calls only set it again.
        /// </summary>
        private bool _isCancelled;
        /// <summary>
        /// Temporary per-run file appender attached to the root logger. SendLog uploads its file
        /// and UnregisterBackupLogger detaches it and deletes the file.
        /// </summary>
        private LoggerFileAppender _fileAppender;
        /// <summary>
        /// Threshold of the main file appender, captured when the backup logger is registered and
        /// restored when it is unregistered, after SetLogLevel may have changed it.
        /// </summary>
        private log4net.Core.Level _oldRootLevel;

        /// <summary>
        /// Snapshot size and file count read from the item repository just before the pipeline
        /// runs; CheckAlerts receives them to compare with the new snapshot.
        /// </summary>
        private long _storageBeforeBackup;
        private long _fileCountBeforeBackup;
        /// <summary>
        /// Filled through the out parameter of GetFreeSpaceRemaining.
        /// </summary>
        private StorageInfo _storageInfo;

        #endregion variables

        public IApplicationPreferences AppPreferences { get { return _appPreferences; } }

        #region construction

        /// <summary>
        /// Forwards to the retry proxy, so the reconnect setting lives on the communication layer
        /// rather than on this object.
        /// </summary>
        public bool ShouldReconnect
        {
            get { return _retryProxy.ShouldReconnect; }
            set { _retryProxy.ShouldReconnect = value; }
        }

        #endregion construction

        #region Backup

        /// <summary>
        /// Entry point for one run. isJobSchedule marks a scheduled rather than a manual start: it
        /// sets IsScheduled and BackupMethod and is passed to the power check. Backup failures are
        /// recorded in _backupsInfo.Result and in the report rather than thrown to the caller.
        /// </summary>
        public void Backup( bool isJobSchedule )
        {
            _httpProtocolProvider.ResetConnection();
            _logger.Info( "*******************************************" );
            _logger.InfoFormat( "Starting backup for saveset '{0}' (GarroTia {1} v{2})", _saveset.SaveSetName, SoftwareInfo.SoftwareEdition, SoftwareInfo.Version );

            // The ping worker, the credential-prompt suppression and the child container all live
            // for the whole run and are disposed in reverse order when it ends. Registrations made
            // in the child container stay out of _mainContainer.
            using ( KeepSessionAlive() )
            using ( ImpersonationProxy.SuppressPromptCredentials() )
            using ( IUnityContainer container = _mainContainer.CreateChildContainer() )
            {
                try
                {
                    try
                    {
                        _progressHelper.RaiseNewStep( ProgressSteps.Connection );
                        _saveset.RemotingConfig.RefreshSaveSetStatus();
                        // When the refreshed status is not ready, the run stops before anything is
                        // registered or reported: only a network-error message is raised and the
                        // status timer restarted. The outer finally block below still runs on this
                        // return.
                        if ( _saveset.Status != SaveSetStatus.IsReady )
                        {
                            _client.RaiseMessageEvent( new MessageEventArgs( MessageEventType.BackupScanFinished_NetworkError ) );
                            _saveset.RemotingConfig.InitBackupStatusTimer();
                            return;
                        }

                        // remember business objects in unity container
                        RegisterUnityObjects( container );

                        // Both types are registered with container-controlled lifetime in
                        // RegisterUnityObjects, so these are the single instances that every later
                        // resolution in this container returns.
                        BackupReportSender reporter = container.Resolve<BackupReportSender>();
                        ProcessBuilder processBuilder = container.Resolve<ProcessBuilder>(); // we need to dispose a process otherwise we get memory leaks

                        try
                        {
                            // Default used if CheckInfo never runs; its log flag and oldest report
                            // id then keep their default values in the post-backup steps.
                            SaveSetActionType saveSetActionType = new SaveSetActionType();

                            // Fetched here so that, once this point is reached, both finally
                            // blocks can release the shadow copy.
                            _vssHelper = ServiceLocator.Instance.GetService<IVssHelper>();
                            RegisterBackupLogger();

                            LanguageHelper.SetLanguageFromRegistry();

                            WindowsIdentity identity = WindowsIdentity.GetCurrent();
                            if ( identity != null )
                            {
                                _logger.InfoFormat( "Service account: {0} - Current thread language: {1}", identity.Name, Thread.CurrentThread.CurrentCulture.DisplayName );
                            }

                            var isLocalBackupWithNetworkDisconnected = false;
                            var backupOfflineDirectory = String.Empty;

                            // An offline backup resolves its target directory now, but an empty
                            // result is acted on only after authentication and the server checks,
                            // where it throws.
                            if ( _saveset.IsBackupOffline )
                            {
                                backupOfflineDirectory = BackupOfflineHelper.GetBackupOfflineDirectory();
                                _logger.Info( "Backup type : OFFLINE" );
                            }
                            else if ( _saveset.StorageType == SaveSetStorageType.Local && BackupLocalHelper.IsLocalDriveConnected( _saveset.LocalStoragePath ) )
                            {
                                var info = _saveset.GetSaveSetInfo();
                                // The flag is set only when the local drive is connected and
                                // either the storage path exists, the save set has no info, or its
                                // counter is still zero. A local backup without the flag later
                                // fails with BackupLocalDrivePathNotFoundException.
                                if ( SystemIOHelper.Exists( _saveset.LocalStoragePath ) || info == null || info.SaveSetCounter == 0 )
                                {
                                    isLocalBackupWithNetworkDisconnected = true;
                                }
                            }

                            // Method, type and schedule flags are copied into the parameters and
                            // the report before any stage runs, so even an early failure report
                            // carries them.
                            _backupParameters.IsScheduled = isJobSchedule;
                            _backupParameters.StorageType = _saveset.StorageType;
                            _backupsInfo.BackupMethod = isJobSchedule ? BackupMethod.Scheduled : BackupMethod.Manual;
                            _backupsInfo.Type = _saveset.IsBackupOffline ? ReportType.Offline : ReportType.Backup;

                            if ( _backupParameters.StorageLimited )
                            {
                                _logger.Info( "Backup storage limited." );
                                SaveSetInfo info = _saveset.GetSaveSetInfo();
                                _saveset.SetSaveSetInfo( info );
                            }

                            // checkPlandification decides later whether the snapshot is committed
                            // and alerts are checked. It is set only at the end of this try block,
                            // so it stays false whenever the main phase throws.
                            _backupParameters.StorageOverflow = 0;
                            var checkPlandification = false;
                            try
                            {
                                var updateLevel = container.Resolve<UpdateManager>().GetUpdateLevel();
                                // An optional update is tried first. If DoInstall returns true the
                                // run ends without a backup; any exception from the attempt is
                                // swallowed and the backup goes on.
                                if ( updateLevel == UpdateLevel.OptionnalUpdate )
                                {
                                    try
                                    {
                                        IProcessControl processControl = _processControl;
                                        if ( container.Resolve<UpdateManager>().DoInstall( _client, OoConstants.UpdateTimeout, processControl ) )
                                        {
                                            return;
                                        }
                                    }
                                    catch ( Exception )
                                    {
                                        // job will be continued
                                    }
                                }

                                // Each run gets a new id of 32 hex digits (a GUID with its dashes
                                // removed). The report and the HTTP provider share it before the
                                // report row is created and its first part is sent.
                                _backupsInfo.UUID = Guid.NewGuid().ToString().Replace( "-", "" );
                                _httpProtocolProvider.UUID = _backupsInfo.UUID;
                                _logger.InfoFormat( "Backup report GUID: {0}", _backupsInfo.UUID );
                                container.Resolve<IReportInfoRepository>().Create( _backupsInfo );
                                reporter.SendFirstReportPart();
                                // Order matters here: the working snapshot and the hash
                                // repositories are set up before the checks run. A check that
                                // throws ends the main phase, and GetReportResultFromException
                                // turns the exception type into the result, for example
                                // PowerVerificationException into FailedPower.
                                OpenWorkingSnapshot( container );
                                processBuilder.Run<ServerAuthentication>( Locker.SerialNumberV6, _saveset.SaveSetID );
                                processBuilder.Run<CheckDialupNetwork>( ActionToValidate.Backup, _backupParameters.CheckNetworkLimitationEnabled );
                                processBuilder.Run<CheckPowerSupply>( _client, isJobSchedule );
                                // CheckPlanification receives the main backup schedule task and
                                // the backup parameters through type-based injection parameters.
                                processBuilder.Run<CheckPlanification>(
                                    new InjectionParameter( typeof( IScheduleTask ), _saveset.GetMainScheduleTask( ScheduleTaskActions.Backup ) ),
                                    new InjectionParameter( typeof( AParametersBase ), _backupParameters ) );

                                if ( !_appPreferences.IsConfigSentToServer )
                                {
                                    _saveset.PreferenceManager.SynchronizeConfiguration();
                                    _saveset.PreferenceManager.SendConfigurationToServer();
                                }

                                SendUserLog();

                                _logger.Info( "Starting CheckInfo..." );
                                // Computed from the user's quota and the current usage; see
                                // GetFreeSpaceRemaining for the unlimited and no-info cases.
                                _backupParameters.FreeSpaceRemaining = GetFreeSpaceRemaining( _saveset, out _storageInfo );
                                
                                // The server's answer steers the rest of the run: its log flag
                                // sets the log level here and forces a log upload later, and its
                                // oldest report id bounds the local report cleanup.
                                saveSetActionType = CheckInfo();
                                SetLogLevel( saveSetActionType.log );
                                SendSystemInfo();

                                // The target checks come after authentication and system info. A
                                // missing offline directory throws a plain Exception, which maps
                                // to FailedServerOther; a missing local path maps to
                                // FailedLocalPathNotFound.
                                if ( _saveset.IsBackupOffline )
                                {
                                    if ( String.IsNullOrEmpty( backupOfflineDirectory ) )
                                    {
                                        throw new Exception( Strings.backup_offline_disk_not_found );
                                    }
                                }
                                else if ( _saveset.StorageType == SaveSetStorageType.Local && !isLocalBackupWithNetworkDisconnected )
                                {
                                    _logger.ErrorFormat( "Backup local path or drive not available '{0}'", _saveset.LocalStoragePath );
                                    throw new BackupLocalDrivePathNotFoundException();
                                }

                                // RunScript logs failures and exit codes without throwing, so a
                                // failing before-script does not stop the backup.
                                RunScriptBefore();

                                // Read before RunProcess changes the repository, so CheckAlerts
                                // gets before and after figures.
                                container.Resolve<IServiceItemsRepository>().GetSnapshotInfo( out _fileCountBeforeBackup, out _storageBeforeBackup );
                                RunProcess( container );

                                // Reached only when RunProcess did not throw, so the counter
                                // counts completed pipeline runs, empty ones included.
                                SaveCounterIncrement();

                                // An empty snapshot becomes FailedServerOther if the Error flag is
                                // set, and SucceedEmptySnapshot otherwise. Otherwise a result
                                // still Undefined becomes SucceedNoError, and any result the
                                // pipeline already set is kept.
                                if ( _backupsInfo.SnapshotFilesCount == 0)
                                {
                                    _backupsInfo.Result = (_backupsInfo.Error ? ReportResult.FailedServerOther : ReportResult.SucceedEmptySnapshot);
                                }
                                else if ( _backupsInfo.Result == ReportResult.Undefined )
                                {
                                    _backupsInfo.Result = ReportResult.SucceedNoError;
                                }
                                
                                // A successful offline run attaches the save set to its offline
                                // demand and switches it back to normal server mode for later
                                // runs.
                                if ( _backupsInfo.Succeeded )
                                {
                                    // if everything goes well we save the last good config
                                    SaveLastGoodConfiguration();

                                    // after a successful backup offline
                                    if ( _saveset.IsBackupOffline )
                                    {
                                        _saveset.AttachSaveSetToBackupOfflineDemand();
                                        _saveset.SetIsBackupOffline( false );
                                        _saveset.Status = SaveSetStatus.ConnectToServer;
                                    }
                                }

                                // Only a result other than SucceedEmptySnapshot and
                                // FailedServerOther leads to a commit and an alert check. For
                                // example, SucceedNoError sets the flag to true and
                                // SucceedEmptySnapshot sets it to false.
                                checkPlandification = ( _backupsInfo.Result.In( ReportResult.SucceedEmptySnapshot, ReportResult.FailedServerOther ) == false );
                            }
                            catch ( Exception ex )
                            {
                                // Every failure of the main phase lands here. The result is
                                // derived from the exception, the working snapshot is discarded
                                // and the report details deleted, and execution continues into the
                                // post-backup reporting.
                                SetBackupState( "Backup process has stopped", container, ex );
                            }
                            
                            try
                            {
                                // Pausing is turned off from here on, while the run commits and
                                // reports.
                                _processControl.CanPause = false;

                                // The report is closed with an end time and stored before anything
                                // else is sent, whatever the result.
                                UpdateBackupInfo( container );
                                var scannedItems = new List<string>();

                                // Without a transport, nothing is committed or sent to the server
                                // and old reports are not cleaned up; only the log-related steps
                                // in the finally block still run.
                                if ( _backupParameters.CommunicationTransport != null )
                                {
                                    try
                                    {
                                        // when we start the backup, we determine which folders are empty
                                        // after the backup we want to check which of them still contains files
                                        scannedItems = GetEmptySelection( container );

                                        // On the commit path, the server receives the snapshot
                                        // with both referential checksums and returns an id. That
                                        // id commits the working snapshot, and the save set
                                        // element's size and file count are updated. On the other
                                        // path, only the final report part is sent.
                                        if ( checkPlandification )
                                        {
                                            // These names must match the ones OpenWorkingSnapshot
                                            // used to register the two repositories.
                                            var blockRepository = container.Resolve<IHashRepository>( "BlockRepository Instance" );
                                            var sequenceRepository = container.Resolve<IHashRepository>( "SequenceRepository Instance" );

                                            _progressHelper.RaiseNewStep( ProgressSteps.SendingInformations );

                                            var result = container.Resolve<DatabaseChecker>()
                                                                  .SendSnapshot(_backupsInfo, blockRepository.Checksum, sequenceRepository.Checksum);

                                            container.Resolve<ISaveSetRepository>().CommitWorkingSnapshot( result.Id );
                                            _saveset.SaveSetElement.TotalSize = result.SaveSetUncompressedSize;
                                            _saveset.SaveSetElement.FileCount = _backupsInfo.SnapshotFilesCount;
                                        }
                                        else
                                        {
                                            reporter.SendFinalReportPart();
                                        }
                                    }
                                    catch ( Exception ex )
                                    {
                                        // If sending fails on the commit path, the final report
                                        // part is still attempted so the server gets the end of
                                        // the report. On the other path, that call was the one
                                        // that failed, so it is not retried.
                                        SetBackupState( "Cannot send snapshot", container, ex );

                                        if ( checkPlandification )
                                        {
                                            try
                                            {
                                                reporter.SendFinalReportPart();
                                            }
                                            catch ( Exception e )
                                            {
                                                _logger.Error( "Send final report also fail", e );
                                            }
                                        }
                                    }

                                    // The message is empty here; only the outermost handler in
                                    // Backup passes an exception message to AddEvent.
                                    AddEvent( _backupsInfo, String.Empty );
                                    RunScriptAfter();

                                    reporter.SendFullReport( _backupsInfo.Id, _backupsInfo.UUID, _saveset );

                                    // Alerts get the empty selected folders found above, plus the
                                    // size and count captured before the pipeline.
                                    if ( checkPlandification )
                                    {
                                        processBuilder.Run<CheckAlerts>( _saveset, scannedItems, _storageBeforeBackup, _fileCountBeforeBackup );
                                    }

                                    // Reports older than the server's oldest kept id are removed
                                    // locally, and the schedule tasks are told how many were
                                    // deleted.
                                    _logger.InfoFormat( "Deleting old reports, oldest report guid to keep : {0}", saveSetActionType.oldestReportUuid );
                                    long numDeletedReports = container.Resolve<IReportInfoRepository>().RemoveOldReports( saveSetActionType.oldestReportUuid );
                                    _saveset.RemoveOldReportsForScheduleTasks( numDeletedReports );
                                }
                            }
                            catch ( Exception ex )
                            {
                                // Post-backup failures are only logged; they leave the result
                                // already computed unchanged.
                                _logger.Error( "Unexpected errors in post backup actions", ex );
                            }
                            finally
                            {
                                // Detaches the stop-check callback from the compressed file
                                // factory before the log file is compressed and sent below.
                                _compressedFileFSFactory.CheckStopEvents = null;

                                // The log is uploaded when the server asked for it or the run did
                                // not succeed; SendLog itself returns at once when there is no
                                // transport.
                                if ( saveSetActionType.log || !_backupsInfo.Succeeded )
                                {
                                    SendLog();
                                }

                                SendUserCommands();

                                _progressHelper.Dispose();
                                _vssHelper.ReleaseSnapshot( _backupsInfo.Succeeded );
                                CleanTempFolder();

                                // force garbage collector to release reference to files.
                                GC.Collect();
                            }
                        }
                        finally
                        {
                            // don't dispose reporter, it is needed for error reports
                            processBuilder.Dispose();
                        }
                    }
                    catch ( Exception ex )
                    {
                        // Catches failures outside the main phase's own handler, such as errors
                        // while registering or resolving container objects, and records them as
                        // FailedUnexpected with an application event.
                        _logger.Error( "Unexpected exception", ex );
                        _backupsInfo.Result = ReportResult.FailedUnexpected;
                        AddEvent( _backupsInfo, ex.Message );
                    }
                }
                finally
                {
                    // Runs on every exit, including the not-ready return: it ends transfer
                    // progress, logs out, closes the item session, reverts impersonation, releases
                    // the shadow copy and restores logging.
                    _progressHelper.RaiseTransferEnded();
                    _httpProtocolProvider.Logout();

                    // Only OpenWorkingSnapshot registers IServiceItemsRepository, so this skips
                    // the close when the run failed or returned before that point.
                    if ( container.IsRegistered<IServiceItemsRepository>() )
                    {
                        _logger.Info( "Closing saveset." );
                        container.Resolve<IServiceItemsRepository>().CloseSession();
                    }

                    ImpersonationProxy.Revert();

                    // Null when the run stopped before the helper was fetched from the service
                    // locator.
                    if ( _vssHelper != null )
                    {
                        _vssHelper.ReleaseSnapshot( _backupsInfo.Succeeded );
                    }

                    // Must come after SendLog, which reads the temporary log file that this call
                    // deletes.
                    UnregisterBackupLogger();
                    _logger.InfoFormat( "End of backup for saveset '{0}' ({1}), result is {2}", _saveset.SaveSetName, _saveset.SaveSetID, _backupsInfo.Result );
                    _logger.Info( "*******************************************" );
                }

                // A cancelled run never triggers the configured shutdown.
                if ( _isCancelled == false )
                {
                    ShutdownComputerIfNecessary();
                }
            }
        }

        /// <summary>
        /// Best effort: a failing entry is logged and skipped, and a failure to list the folder is
        /// logged, so this cleanup does not fail the backup.
        /// </summary>
        private void CleanTempFolder()
        {
            // clean backup temp folder without error
            try
            {
                // Only entries with the .garralia extension are removed, so other files in the
                // shared temp folder are left alone.
                var items = Directory.GetFileSystemEntries( _backupParameters.TempFolder, "*.garralia" );
                foreach ( var item in items )
                {
                    try
                    {
                        // An entry can be a directory or a file; a directory is removed with all
                        // its content.
                        if (Directory.Exists( item ))
                        {
                            Directory.Delete( item, true );
                        }
                        else
                        {
                            File.Delete( item );
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.WarnFormat("Cannot remove '{0}', {1}", item, ex.Message);
                    }
                }
            }
            catch ( Exception ex )
            {
                _logger.WarnFormat( "Cannot clean temporary folder, {0}", ex.Message );
            }
        }

        /// <summary>
        /// Purges items marked Remove_OK and empty folders from the item repository before the
        /// pipeline starts. An error is logged and rethrown, which aborts RunProcess.
        /// </summary>
        private void CleanUpFilesFolders( IUnityContainer container )
        {
            try
            {
                _logger.Info( "Clean empty files and folders." );
                IServiceItemsRepository serviceItemsRepository = container.Resolve<IServiceItemsRepository>();

                // remove deleted files and folders
                serviceItemsRepository.DeleteFilesWithState( FileState.Remove_OK, null );

                // remove all empty (new) folders
                serviceItemsRepository.RemoveAllEmptyFolders(null);
            }
            catch ( Exception ex )
            {
                _logger.Error( string.Format( "Cannot delete files with RemoveOK state, {0}", ex.Message ), ex );
                throw;
            }
        }

        /// <summary>
        /// Resets the item processing state inside one database transaction. If the reset throws,
        /// the commit is not reached, and the error is logged and rethrown so the pipeline does not
        /// start.
        /// </summary>
        private void ResetProcessingState( IUnityContainer container )
        {
            try
            {
                _logger.Info( "Reset file items state to not processed." );
                IServiceItemsRepository serviceItemsRepository = container.Resolve<IServiceItemsRepository>();
                using (var transaction = serviceItemsRepository.CreateDbTransaction())
                {
                    serviceItemsRepository.InitializeProcessingState(transaction.Transaction);
                    transaction.Commit();
                }
            }
            catch ( Exception ex )
            {
                _logger.Error( string.Format( "Cannot reset processing state, {0}", ex.Message ), ex );
                throw;
            }
        }

        /// <summary>
        /// Registers the run's objects in the child container. ContainerControlledLifetimeManager
        /// makes the counting service, the process builder and the report sender single instances
        /// within that container.
        /// </summary>
        private void RegisterUnityObjects( IUnityContainer container )
        {
            try
            {

                ISaveSetRepository saveSetRepository = container.Resolve<ISaveSetRepository>();
                container.RegisterInstance<IReportInfoRepository>( saveSetRepository.GetReportInfoRepository() );
                container.RegisterInstance<IReportDetailRepository>( saveSetRepository.GetReportDetailRepository() );
                container.RegisterInstance<IApplicationPreferences>( _appPreferences );
                container.RegisterType<ICountingService, CountingService>( new ContainerControlledLifetimeManager() );
                container.RegisterType<ProcessBuilder>( new ContainerControlledLifetimeManager() );
                container.RegisterType<BackupReportSender>( new ContainerControlledLifetimeManager() );
                container.RegisterInstance<BackupParameters>( _backupParameters );
                container.RegisterInstance( typeof( IReportInfo ), _backupsInfo );
                // Scan parameters are built once per run; InitShadowCopyEngine later adds the
                // shadow copy components to this same registered instance.
                container.RegisterInstance<ScanParametersBackup>( CreateScanParameters() );
                container.RegisterInstance<ISaveSetPreferences>( _preferencesSaveSet );
                container.RegisterInstance<IEnumerable<FileGroup>>( _fileGroups );
                container.RegisterInstance<IProgressEvent>( _progressHelper );
                container.RegisterInstance<IPreferencesManager>( _saveset.PreferenceManager );
                container.RegisterInstance<BackupConfig>( _saveset.SaveSetElement.Config );
                // ProcessControl is resolved only after the other registrations and then
                // registered as IProcessControl, so later resolutions here get the same instance
                // that Pause and Cancel use.
                _processControl = container.Resolve<ProcessControl>();
                _processControl.CanPause = true;
                container.RegisterInstance<IProcessControl>( _processControl );
            }
            catch ( Exception ex )
            {
                _logger.Error( string.Format( "Cannot initialize unity container, {0}", ex.Message ), ex );
                throw;
            }
        }

        /// <summary>
        /// Creates the working snapshot on top of the last snapshot and registers its item
        /// repository. It then checks the local block and sequence hash repositories against the
        /// server's referential hashes, rebuilding them where needed, and registers them by name.
        /// CommunicationTransport is dereferenced here without a check.
        /// </summary>
        private void OpenWorkingSnapshot( IUnityContainer container )
        {
            IServiceItemsRepository serviceItemsRepository;
            var saveSetRepository = container.Resolve<ISaveSetRepository>();
            var snapshot = _saveset.GetLastSnapshot();
            var cryptoService = container.Resolve<ICryptoService>();

            saveSetRepository.CreateWorkingSnapshot( snapshot, _httpProtocolProvider, cryptoService, out serviceItemsRepository );
            container.RegisterInstance( serviceItemsRepository );
            
            // Offline backups count as local for the hash repositories, the same as save sets with
            // local storage.
            var isLocalBackup = _saveset.IsBackupOffline || _saveset.StorageType == SaveSetStorageType.Local;
            var referentialHashes = _backupParameters.CommunicationTransport.GetReferentialHashes();

            var blockRepository = CheckBlockReferential( saveSetRepository, referentialHashes, _backupParameters.CommunicationTransport, cryptoService,isLocalBackup);
            container.RegisterInstance( "BlockRepository Instance", blockRepository );

            var sequenceRepository = CheckSequenceReferential( saveSetRepository, referentialHashes, _backupParameters.CommunicationTransport, cryptoService, isLocalBackup);
            container.RegisterInstance( "SequenceRepository Instance", sequenceRepository );
        }

        private IEnumerable<ISelectionItem> GetSelection()
        {
            return _saveset.GetSelections();
        }

        /// <summary>
        /// Inclusion of hidden, system and access-denied files comes from the save set preferences.
        /// The selection and the filters are copied into lists so the parameters hold a fixed set
        /// for the run.
        /// </summary>
        private ScanParametersBackup CreateScanParameters()
        {
            List<ISelectionFilter> filters = _saveset.GetFiltersForSelection().ToList();
            
            ScanParametersBackup scanParametersBackup = new ScanParametersBackup
                {
                    IncludeHiddenFiles = _preferencesSaveSet.SaveHiddenFiles,
                    IncludeSystemFiles = _preferencesSaveSet.SaveSystemFiles,
                    IncludeAccessDeniedFiles = _preferencesSaveSet.SaveAccessDeniedFiles,
                    Selection = GetSelection().ToList(),
                    Filters = filters
                };


            return scanParametersBackup;
        }

        /// <summary>
        /// Only the computer id is filled in before the system info is serialized to XML; failures
        /// are logged and ignored.
        /// </summary>
        private void SendSystemInfo()
        {
            try
            {
                _logger.Info("Sending sytem informations...");
                var saveSetInfo = _saveset.GetSaveSetInfo();
                SystemInfo systemInfo = new SystemInfo();
                systemInfo.GarroTiaInfo.ComputerId = saveSetInfo.ComputerID;
                XmlDocument xml = systemInfo.GetXml();
                _httpProtocolProvider.SendSystemInfo(xml);
            }
            catch(Exception e)
            {
                _logger.Error("Error sending system information", e);
            }
        }

        /// <summary>
        /// Called only after a successful run; a failure is logged and leaves the result unchanged.
        /// </summary>
        private void SaveLastGoodConfiguration()
        {
            try
            {
                _logger.Info( "Saving last good configuration..." );
                _httpProtocolProvider.SaveLastGoodConfiguration();
            }
            catch ( Exception ex )
            {
                _logger.Error( "Error saving last good configuration", ex );
            }

        }

        /// <summary>
        /// Failures are logged and swallowed, so the user log upload cannot fail the backup.
        /// </summary>
        private void SendUserLog()
        {
            _logger.Info( "Sending  user log..." );
            try
            {
                UserActionLogHelper.SendUserLog(_compressedFileFSFactory, _httpProtocolProvider);
            }
            catch(Exception e)
            {
                _logger.Error("ERROR during user log sending", e);
            }
        }

        /// <summary>
        /// Runs in the final cleanup of every run that got that far; a failure is only logged.
        /// </summary>
        private void SendUserCommands()
        {
            _logger.Info( "Sending  user command counters file..." );
            try
            {
                UserCommandLogger.SendUserCommands( _saveset.GetComputerId(), _httpProtocolProvider );
            }
            catch ( Exception ex )
            {
                _logger.Error( "ERRO while sending user command counters file ", ex );
            }
        }

        /// <summary>
        /// return the paths of the selected folders, which are empty.
        /// we determine after the backup, which of these folders are still empty
        /// </summary>
        /// <returns></returns>
        private List<string> GetEmptySelection( IUnityContainer container )
        {
            return GetSelection().Where( selectionItem
                                          =>
                                          selectionItem.Type == SelectionItemType.Folder &&
                                          selectionItem.State == SelectionItemState.Selected &&
                                          ( SystemIOHelper.Exists( selectionItem.ItemPath ) == false ||
                                            container.Resolve<IServiceItemsRepository>().DirectoryContainsItems( selectionItem.ItemPath, new List<FileState>
                                                {
                                                    FileState.New,
                                                    FileState.Modified,
                                                    FileState.Metadata,
                                                    FileState.Error,
                                                    FileState.CheckSum
                                                } ) == false ) ).Select( selectionItem => selectionItem.ItemPath ).ToList();
        }

        /// <summary>
        /// Wraps the non-proxy provider instance in a PingWorker whose lifetime is the using block
        /// in Backup.
        /// </summary>
        protected IDisposable KeepSessionAlive()
        {
            return new PingWorker(_httpProtocolProvider.NonProxyInstance);
        }

        /// <summary>
        /// Shutdown is skipped when the job scheduler reports pending scheduled jobs for the
        /// current day, given the configured start time. Otherwise a shutdown delayed by 62 seconds
        /// is requested and clients are sent a ShutDownRequested message.
        /// </summary>
        protected void ShutdownComputerIfNecessary()
        {
            if ( _saveset.ApplicationPreferences.ShutdownComputerPostTasks )
            {
                var jobManager = ServiceLocator.Instance.GetService<IJobScheduler>();
                if (jobManager != null && jobManager.HasPendingScheduledJobsForTheCurrentDay( _saveset.ApplicationPreferences.StartTime ))
                {
                    // allow new backup jobs to start
                    return;
                }

                _logger.Info( "Shutdown computer..." );
                ShutdownHelper.DoDelayedShutdown(TimeSpan.FromSeconds(62));
                _client.RaiseMessageEvent( new MessageEventArgs( MessageEventType.ShutDownRequested ) );
            }
        }

        /// <summary>
        /// Diagnostics runs record no application event. Otherwise the event carries the report id
        /// as an invariant-culture string and a severity taken from GetSeverity.
        /// </summary>
        protected void AddEvent( ReportInfo reportInfo, String message )
        {
            if ( _backupParameters.IsDiagnostics == false ) // no event in diagnostic
            {
                var evt = new ApplicationEvent
                {
                    ReportId = reportInfo.Id.ToString( CultureInfo.InvariantCulture ),
                    SaveSetId = _saveset.SaveSetID,
                    EventType = ApplicationEventType.Backup,
                    Timestamp = TimeService.Now,
                    SaveSetName = _saveset.SaveSetName,
                    Severity = GetSeverity( reportInfo ),
                    Message = message
                };

                _saveset.RemotingConfig.AddEvent(evt);
            }
        }

        /// <summary>
        /// Warning takes precedence over success: a warning with SucceedEmptySnapshot gives
        /// EmptyWarning, and any other warning gives Warning. Among failures, FailedServerOther and
        /// FailedCorruptedData get their own severities and every other result gives Failed.
        /// </summary>
        private ApplicationEventSeverity GetSeverity( ReportInfo reportInfo )
        {
            if ( reportInfo.Warning )
                return reportInfo.Result == ReportResult.SucceedEmptySnapshot ? ApplicationEventSeverity.EmptyWarning : ApplicationEventSeverity.Warning;

            if ( reportInfo.Succeeded )
                return ApplicationEventSeverity.Succeeded;

            switch ( reportInfo.Result )
            {
                case ReportResult.FailedServerOther:
                    return ApplicationEventSeverity.FailedServerOther;
                case ReportResult.FailedCorruptedData:
                    return ApplicationEventSeverity.FailedCorruptedData;
            }
            return ApplicationEventSeverity.Failed;
        }

        /// <summary>
        /// Returns the first LoggerFileAppender in the log4net repository, or null when there is
        /// none.
        /// </summary>
        protected LoggerFileAppender GetMainAppender()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            return hierarchy.GetAppenders().FirstOrDefault( a => a is LoggerFileAppender ) as LoggerFileAppender;
        }

        /// <summary>
        /// Writes buffered events out through the appender; a null appender is ignored.
        /// </summary>
        protected void FlushPendingLogs(LoggerFileAppender appender)
        {
            if (appender != null)
                appender.WritePendingEvents( true, false );
        }

        /// <summary>
        /// Flushes the temporary appender, then streams its file through the compressed file
        /// factory to the transport. ReadWrite sharing keeps the open from being blocked by the
        /// appender that still writes to the file. A failure is only a warning.
        /// </summary>
        private void SendLog()
        {
            if ( _backupParameters.CommunicationTransport == null )
                return;

            try
            {
                _progressHelper.RaiseNewStep( ProgressSteps.SendingLog );
                string logFile = _fileAppender.File;

                FlushPendingLogs(_fileAppender);

                using ( Stream fileStream = SystemIOHelper.OpenFile( logFile, Alphaleonis.Win32.Filesystem.FileMode.Open, Alphaleonis.Win32.Filesystem.FileAccess.Read, Alphaleonis.Win32.Filesystem.FileShare.ReadWrite ) )
                    using ( IDisposableFileFS compressedFileFS = _backupParameters.CompressedFileFSFactory.CreateCompressedFileFS( fileStream, logFile, SystemIOHelper.GetLastWriteTimeUtc( logFile ) ) )
                        using ( Stream compressedFileStream = compressedFileFS.OpenRead() )
                        {
                            _backupParameters.CommunicationTransport.SendLog( compressedFileStream );
                        }

                _logger.InfoFormat("Application log sent to server {0} ({1})", _saveset.SaveSetName, _saveset.SaveSetID);
            }
            catch ( Exception ex )
            {
                _logger.Warn( "Cannot sending log file", ex );
            }
        }

        /// <summary>
        /// Must be call to log in report lastException.
        /// This will be usefull for diagnostics.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="container"></param>
        /// <param name="exception"></param>
        private void SetBackupState( string message, IUnityContainer container, Exception exception )
        {
            // The result is always replaced by the mapping of this exception; the repository steps
            // then run in order, and if one throws the remaining ones are skipped and the error is
            // only logged.
            _backupsInfo.Result = GetReportResultFromException( exception, _backupsInfo.Result );
            _logger.Error( string.Format( "{0}, {1} {2}", message, (exception != null ? exception.Message : ""), _backupsInfo.Result ) );

            try
            {
                container.Resolve<IReportInfoRepository>().Update( _backupsInfo );
                container.Resolve<ISaveSetRepository>().DiscardWorkingSnapshot();
                container.Resolve<IReportInfoRepository>().DeleteDetails( _backupsInfo.Id );
            }
            catch ( Exception e )
            {
                _logger.Error( "Cannot update backups info", e );
            }
        }

        /// <summary>
        /// Checks for a stop first. Only when open files are to be saved does it create a shadow
        /// copy for the allowed writers and copy their component list into the registered scan
        /// parameters. A failure is logged and the backup continues without a shadow copy.
        /// </summary>
        private void InitShadowCopyEngine( IUnityContainer parentContainer )
        {
            _processControl.CheckStopEvents();

            if ( _preferencesSaveSet.SaveOpenFiles )
            {
                try
                {
                    _progressHelper.RaiseNewStep( ProgressSteps.Snapshot );
                    _vssHelper.CreateSnapshot( _vssHelper.GetComponents( VssHelper.AllowedWriters ) );
                    _logger.Info( "Shadow copy is initialized" );
                    var scanParameterBackup = parentContainer.Resolve<ScanParametersBackup>();
                    scanParameterBackup.VssComponents = _vssHelper.GetComponents( VssHelper.AllowedWriters );
                }
                catch ( Exception ex )
                {
                    _logger.Error( "Can't initialize Vss engine", ex );
                }
            }
        }

        /// <summary>
        /// Adds a per-run appender named BackupAppender to the root logger, writing to a
        /// timestamped file in the system temp folder. Encoding and buffer size follow the main
        /// appender and fall back to UTF-8 and 20 when there is none.
        /// </summary>
        private void RegisterBackupLogger()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            var consoleAppender = GetMainAppender();

            // put all logs in temporary file
            string logFileName = Path.Combine(Path.GetTempPath(),
                String.Format( "logfile_{0:yyyy-MM-dd HH-mm-ss}.txt", TimeService.Now ) );

            _fileAppender = new LoggerFileAppender
                {
                    Name = "BackupAppender",
                    Encoding = (consoleAppender != null ? consoleAppender.Encoding : Encoding.UTF8),
                    bufferSize = (consoleAppender != null ? consoleAppender.bufferSize : 20),
                    File = logFileName,
                    DatePattern = null,
                    RollingStyle = LoggerFileAppender.RollingMode.Size
                };

            _logger.InfoFormat( "Backup log file {0}", logFileName );

            _fileAppender.Layout = new PatternLayout
                {
                    ConversionPattern = "%d [%t] %-5p %c - %m%n"
                };

            // The layout is activated before the appender, and both after their properties are
            // set, as log4net expects for appenders configured in code.
            _fileAppender.Layout.ActivateOptions();
            _fileAppender.ActivateOptions();

            Logger root = hierarchy.Root;
            root.AddAppender( _fileAppender );

            if ( consoleAppender != null )
                _oldRootLevel = consoleAppender.Level;
        }

        /// <summary>
        /// Debug when the server's log flag is set and Info otherwise, applied to both the main and
        /// the temporary appender.
        /// </summary>
        private void SetLogLevel( bool logDebug )
        {
            var consoleAppender = GetMainAppender();
            
            if ( consoleAppender != null )
                consoleAppender.Level = logDebug ? log4net.Core.Level.Debug : log4net.Core.Level.Info;

            if ( _fileAppender != null )
                _fileAppender.Level = logDebug ? log4net.Core.Level.Debug : log4net.Core.Level.Info;
        }

        /// <summary>
        /// Reverses RegisterBackupLogger: detaches the appender, restores and flushes the main
        /// appender, then closes the temporary one and deletes its file. A failure to delete is
        /// only logged.
        /// </summary>
        private void UnregisterBackupLogger()
        {
            if ( _fileAppender == null )
                return;

            var tempLogFile = _fileAppender.File;
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            Logger root = hierarchy.Root;
            root.RemoveAppender( _fileAppender );
            
            var consoleAppender = GetMainAppender();
            if ( consoleAppender != null )
            {
                // writes pending events before removes temporary log file
                consoleAppender.Level = _oldRootLevel;
                FlushPendingLogs( consoleAppender );
            }

            try
            {
                // remove temporary file
                _fileAppender.Close();

                File.Delete( tempLogFile );
            }
            catch ( Exception ex )
            {
                _logger.Error( string.Format( "Cannot delete temp log file {0}", tempLogFile ), ex );
            }
        }

        /// <summary>
        /// Maps known exception types to report results, checking them in this order. A lost
        /// connection becomes FailedServerUnreachable when the internet is reachable and
        /// FailedNetworkOffline otherwise. Any exception that matches none of these gives
        /// FailedServerOther.
        /// </summary>
        private static ReportResult GetReportResultFromException( Exception ex, ReportResult reportResult )
        {
            if (ex is AuthenticationException)
                return ReportResult.FailedLogon;
            if (ex is SuspendedAccountException)
                return ReportResult.FailedSuspendedAccount;
            if (ex is OperationCanceledException)
                return ReportResult.Stopped;
            if ( ex is CommunicationLostException )
            {
                IEnvironment environment = ServiceLocator.Instance.GetService<IEnvironment>();
                return environment.IsConnectedToInternet() ? ReportResult.FailedServerUnreachable : ReportResult.FailedNetworkOffline;
            }
            if ( ex is PowerVerificationException )
                return ReportResult.FailedPower;
            if ( ex is PlanificationException )
                return ReportResult.FailedPlanification;
            if ( ex is NetworkLimitationException )
                return ReportResult.FailedCommunicationLimitation;
            if ( ex is ComputerVerificationException )
                return ReportResult.FailedComputerVerification;
            if ( ex is InvalidTempFolderException )
                return ReportResult.FailedInvalidTempFolder;
            if ( ex is BackupLocalDrivePathNotFoundException )
                return ReportResult.FailedLocalPathNotFound;

            int hresult = HRResultException.GetHResultForException( ex );
            // A disk-full HRESULT is reported as a failure rather than as an empty snapshot; the
            // check runs only after every typed exception above has been ruled out.
            if ( hresult == DiskFullHResult )
            {
                return ReportResult.FailedServerOther;
            }

            // unknown error
            return ReportResult.FailedServerOther;
        }

        /// <summary>
        /// Returns the quota minus the used storage. Local save sets derive their limit through
        /// GetMaxLocalStorage. A negative limit means no limit and becomes long.MaxValue, and with
        /// no storage info the whole limit is returned. Example: limit 100 and used 30 give 70;
        /// limit -1 and used 30 give long.MaxValue minus 30.
        /// </summary>
        private long GetFreeSpaceRemaining(SaveSet saveSet, out StorageInfo storageInfo)
        {
            IUserInfo userInfo = saveSet.UserInfo;
            storageInfo = _saveset.RemotingConfig.GetStorageInfo(_saveset.StorageType);
            long maxStorage;
            if (saveSet.StorageType == SaveSetStorageType.Local)
            {
                maxStorage = userInfo.GetMaxLocalStorage(userInfo.StorageSpace.MaximumStorageSpace);
            }
            else
            {
                maxStorage = userInfo.StorageSpace.MaximumStorageSpace;
            }

            if (maxStorage < 0)
            {
                maxStorage = long.MaxValue;
            }

            if (storageInfo == null)
            {
                return maxStorage;
            }
            return maxStorage - storageInfo.StorageUsed;

        }

        /// <summary>
        /// Marks the report as ended with the current UTC ticks and stores it before any snapshot
        /// or report part is sent.
        /// </summary>
        private void UpdateBackupInfo(IUnityContainer container)
        {
            _logger.Info( "Updating report info..." );
            _backupsInfo.ReportState = ReportState.End;
            _backupsInfo.EndTime = TimeService.UtcNow.Ticks;
            container.Resolve<IReportInfoRepository>().Update( _backupsInfo );

            _logger.InfoFormat( "Backup result : files transfered {0}/{1} , {2} files not transfered, {3} files failed, {4} bytes in snapshot, {5} item in snapshot",
                                _backupsInfo.FilesTransferred, _backupsInfo.FilesToTransfer, _backupsInfo.FilesNotTransferred,
                                _backupsInfo.FilesFailed, _backupsInfo.SnapshotFilesSize, _backupsInfo.SnapshotFilesCount );
        }

        /// <summary>
        /// Does nothing when the save set has no info.
        /// </summary>
        private void SaveCounterIncrement()
        {
            SaveSetInfo info = _saveset.GetSaveSetInfo();
            if ( info != null )
            {
                info.SaveSetCounter++;
                _saveset.SetSaveSetInfo( info );
            }
        }

        /// <summary>
        /// Rethrows after logging, so the main phase fails and SetBackupState maps the exception.
        /// </summary>
        private SaveSetActionType CheckInfo()
        {
            try
            {
                _progressHelper.RaiseNewStep(ProgressSteps.Analysis);
                var result = _httpProtocolProvider.GetInfo( _saveset.SaveSetID );

                _logger.InfoFormat(
                    "Saveset information : Oldest report uuid : '{0}',  synchro : {1}, database : {2}, log : {3}",
                    result.oldestReportUuid,
                    result.synchro, result.database, result.log );
                return result;
            }
            catch (Exception ex)
            {
                _logger.Error( "Check info failed!", ex );
                throw;
            }
        }

        private void RunScriptAfter()
        {
            if ( String.IsNullOrEmpty( _backupParameters.ScriptAfter ) == false )
            {
                _logger.Info("Running script after...");
                _progressHelper.RaiseNewStep( ProgressSteps.ScriptAfter );
                _logger.DebugFormat( "Script after: {0}", _backupParameters.ScriptAfter );
                RunScript( _backupParameters.ScriptAfter );
            }
            else
            {
                _logger.Info("No script after");
            }
        }

        private void RunScriptBefore()
        {
            if ( String.IsNullOrEmpty( _backupParameters.ScriptBefore ) == false )
            {
                _logger.Info("Running script before...");
                _progressHelper.RaiseNewStep(ProgressSteps.ScriptBefore);
                _logger.DebugFormat( "Script before: {0}", _backupParameters.ScriptBefore );
                RunScript( _backupParameters.ScriptBefore );
            }
            else
            {
                _logger.Info("No script before");
            }
        }

        /// <summary>
        /// Writes the script to a temporary .bat file in the OEM code page of the current culture
        /// and runs it without a shell, logging stdout lines as info and stderr lines as warnings.
        /// The exit code is only logged and errors are not thrown, so a failing script does not
        /// stop the backup; the temporary file is deleted in finally.
        /// </summary>
        private void RunScript(string scriptText)
        {
            var scriptFile = PathUtil.GetTempFileName(".bat");

            try
            {
                // in my tests UTF8 does not work
                var encoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
                File.WriteAllText(scriptFile, scriptText, encoding);

                var info = new ProcessStartInfo(scriptFile)
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                };
                using ( var p = new Process() { StartInfo = info } )
                {
                    p.OutputDataReceived += (sender, e) => _logger.InfoFormat("[Script output] {0}", e.Data);
                    p.ErrorDataReceived += (sender, e) => _logger.WarnFormat("[Script error] {0}", e.Data);
                    p.Start();
                    // Asynchronous reading starts after Start and before WaitForExit, so both
                    // redirected pipes are drained while the script runs.
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    p.WaitForExit();

                    _logger.DebugFormat("Script completed with code {0}", p.ExitCode);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                File.Delete(scriptFile);
            }
        }

        /// <summary>
        /// Runs the backup pipeline in its own child container. It sets up the shadow copy, checks
        /// for a stop, cleans and resets the repository, then wires the consumers from the end of
        /// the chain backwards so each can be handed to the stages that feed it.
        /// </summary>
        private void RunProcess(IUnityContainer parentContainer )
        {
            InitShadowCopyEngine( parentContainer );
            _processControl.CheckStopEvents();

            try
            {
                using ( IUnityContainer container = parentContainer.CreateChildContainer() )
                using ( ProcessBuilder processBuilder = container.Resolve<ProcessBuilder>() )
                {
                    EventHandler cancelRequested = null;

                    try
                    {
                        _progressHelper.StartNotification(container.Resolve<ICountingService>(), OperationType.Snapshot);
                        // While the pipeline runs, Cancel reaches the process builder through
                        // CancelRequested. The handler is removed in finally, so a later Cancel
                        // leaves this builder alone.
                        cancelRequested = (s, o) => processBuilder.Cancel();
                        CancelRequested += cancelRequested;

                        container.RegisterType<DirectoryScanner>( new ContainerControlledLifetimeManager() );
                        container.RegisterType<FileBlockAnalyzer>( new ContainerControlledLifetimeManager() );
                        container.RegisterType<FileBlockSender>( new ContainerControlledLifetimeManager() );
                        container.RegisterType<IProgressEvent, IProgressEvent>( new ContainerControlledLifetimeManager() );

                        CleanUpFilesFolders( container );
                        ResetProcessingState( container );

                        // Wiring: DirectoryScanner feeds FileBlockAnalyzer, DataUpdater and
                        // Reporter; FileBlockAnalyzer feeds FileBlockSender and DataUpdater;
                        // FileBlockSender feeds DataUpdater; DataUpdater feeds Reporter.
                        var reportConsumer =
                            processBuilder.AddConsumer<Reporter, ReportFileWorkItem>( "Report" );

                        var dataUpdateConsumer =
                            processBuilder.AddConsumer<DataUpdater, FileWorkItem>( "DataUpdater", null,
                                                                                   reportConsumer );

                        var fileBlockSenderConsumer =
                            processBuilder.AddConsumer<FileBlockSender, IWorkItem>( "FileBlockSender", 200,
                                                                                    dataUpdateConsumer );

                        var fileBlockAnalyzerConsumer =
                            processBuilder.AddConsumer<FileBlockAnalyzer, FileWorkItem>( "FileBlockAnalyzer", null,
                                                                                         fileBlockSenderConsumer,
                                                                                         dataUpdateConsumer );

                        // Start directory scanner
                        processBuilder.RunProducer<DirectoryScanner>( fileBlockAnalyzerConsumer, dataUpdateConsumer,
                                                                      reportConsumer );
                        // The scan report is sent as soon as the scanner producer has been run,
                        // before the compression stage is awaited.
                        container.Resolve<BackupReportSender>().SendScanReport();
                        _progressHelper.RaiseNewStep( ProgressSteps.Compression );

                        // Wait for the end of the compression stage
                        processBuilder.Wait(fileBlockAnalyzerConsumer, fileBlockSenderConsumer, dataUpdateConsumer );

                        // Then run a file deletion
                        processBuilder.RunProducer<FileDeletion>( reportConsumer );

                        // Wait for the end of each stage
                        processBuilder.Wait(reportConsumer);
                        processBuilder.WaitAll();
                    }
                    catch ( Exception ex )
                    {
                        // Wait for all tasks to finish or one TaskProcessor to fail
                        processBuilder.WaitAll( ex );
                    }
                    finally
                    {
                        _progressHelper.StopNotification();
                        // Counters are copied into the report on every exit, so partial runs still
                        // report their counts.
                        container.Resolve<ICountingService>().FillReport( _backupsInfo );

                        if (cancelRequested != null)
                        {
                            CancelRequested -= cancelRequested;
                        }
                    }
                }
            }
            catch(AggregateException e)
            {
                // The result comes from the first inner exception, in order, that is not a stop,
                // unless the result is already an error. The exception rethrown is that one or, if
                // all are stops, the first. Example: inner exceptions [stop, disk error] with a
                // non-error result: the stop is skipped because realException is already set, and
                // the disk error sets the result and is rethrown.
                var realException = e.InnerException;

                 foreach (var innerException in e.InnerExceptions)
                 {
                     // now unpack aggregated exception
                     var ex = ExceptionDefinition.Create( innerException, true );

                     if ( FileStateHelper.IsError( _backupsInfo.Result ) == false )
                     {
                         if ( ex.ReportResult != ReportResult.Stopped || realException == null)
                         {
                             // get a definition of the exception from the first inner thrown exception
                             // The reason is to set a good report result
                             _backupsInfo.Result = ex.ReportResult;
                             realException = innerException;
                         }
                     }
                 }

                 _logger.Warn( string.Format( "Backup process has stopped, '{0}'", realException.Message ));
                throw realException;
            }
            catch ( Exception ex )
            {
                // Any other failure forces FailedServerOther before the exception is rethrown to
                // Backup.
                _logger.Error( string.Format( "RunProcess stopped with exception {0}", ex.Message ), ex );
                _backupsInfo.Result = ReportResult.FailedServerOther;
                throw;
            }
        }

        /// <summary>
        /// Selects the sequence hash, the server download and the repository factory for sequences,
        /// then defers to CheckReferential.
        /// </summary>
        private IHashRepository CheckSequenceReferential(ISaveSetRepository saveSetRepository, ReferentialHashes hashes,
            IBackupCommProvider comm, ICryptoService cryptoService, bool isLocalBackup)
        {
            return CheckReferential(cryptoService, hashes.SequenceHash, comm.GetSequenceReferential,
                saveSetRepository.GetSequenceRepository, isLocalBackup, "sequence referential");
        }

        /// <summary>
        /// Same as the sequence case, but for the block referential.
        /// </summary>
        private IHashRepository CheckBlockReferential(ISaveSetRepository saveSetRepository, ReferentialHashes hashes,
            IBackupCommProvider comm, ICryptoService cryptoService, bool isLocalBackup)
        {
            return CheckReferential(cryptoService, hashes.BlockHash, comm.GetBlockReferential,
                saveSetRepository.GetBlockRepository, isLocalBackup, "block referential");
        }

        /// <summary>
        /// Keeps the local repository only when the server sent a non-empty hash equal to the local
        /// checksum. An empty hash, a mismatch or a failure to read the checksum closes the
        /// repository, deletes its directory, opens a fresh one and downloads the referential
        /// again.
        /// </summary>
        private IHashRepository CheckReferential(ICryptoService cryptoService, byte[] expectedHash,
            Func<int, IEnumerable<IEnumerable<byte[]>>> getReferential,
            Func<ICryptoService, bool, IHashRepository> getNewDatabase, bool isLocalBackup,
            String referentialName)
        {
            var database = getNewDatabase(cryptoService, isLocalBackup);
            try
            {
                var calculatedHash = database.Checksum;
                if (!expectedHash.IsNullOrEmpty() && calculatedHash.SequenceEqual(expectedHash))
                {
                    return database;
                }
            }
            catch (Exception)
            {
                _logger.WarnFormat("Client {0} is corrupted", referentialName);
            }
            // db is corrupted
            database.CloseConnection();
            if (Directory.Exists(database.Path))
            {
                Directory.Delete(database.Path, true);
            }
            database = getNewDatabase(cryptoService, isLocalBackup);
            RebuildReferential(database, cryptoService, getReferential, referentialName);
            return database;
        }

        /// <summary>
        /// Downloads the referential in batches requested with the crypto service's hash length and
        /// adds each batch. A download error is logged and rethrown, which aborts
        /// OpenWorkingSnapshot and the main phase.
        /// </summary>
        private void RebuildReferential(IHashRepository database, ICryptoService cryptoService,
            Func<int, IEnumerable<IEnumerable<byte[]>>> getReferential, String referentialName)
        {
            try
            {
                foreach (var blockRepositoryItemsCollection in getReferential.Invoke(cryptoService.HashLength))
                {
                    database.AddRange(blockRepositoryItemsCollection);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error downloading " + referentialName, e);
                throw;
            }
            _logger.InfoFormat("Client {0} is now synchronized with server", referentialName);
        }


        #endregion Backup

        #region Pause

        /// <summary>
        /// False until RegisterUnityObjects has created the process control.
        /// </summary>
        public bool IsPaused
        {
            get { return _processControl != null && _processControl.IsPaused; }
        }

        /// <summary>
        /// Maybe null instance
        /// </summary>
        public DateTime? AutoStopTime
        {
            get { return _processControl == null ? (DateTime?)null : _processControl.AutoStopTime; }
            // A value set before the process control exists is ignored.
            set
            {
                if ( _processControl != null )
                {
                    _processControl.AutoStopTime = value;
                }
            }
        }

        #endregion Pause

        #region CancelRequested event

        /// <summary>
        /// Raised by Cancel; RunProcess subscribes to it only while the pipeline runs.
        /// </summary>
        private event EventHandler CancelRequested;

        #endregion CancelRequested event

        #region Cancel

        /// <summary>
        /// cancel current backup
        /// </summary>
        /// <param name="cancelledByUser">true if stop has been called by a user</param>
        public void Cancel(bool cancelledByUser)
        {
            // Only the first call forwards to the process control, records whether the user asked,
            // notifies the pipeline, shows the cancelling step and stops selection analysis; later
            // calls change nothing further.
            if (_isCancelled == false)
            {
                // Cancel pause
                if (_processControl != null)
                {
                    _processControl.Cancel(cancelledByUser);
                }

                _backupParameters.CancelledByUser = cancelledByUser;

                if (CancelRequested != null)
                {
                    // Raised with null event arguments.
                    CancelRequested(this, null);
                }

                _progressHelper.RaiseNewStep( ProgressSteps.Cancelling );

                if (_saveset != null)
                {
                    _saveset.CancelSelectionAnalysis();
                }
            }
            _isCancelled = true;
        }

        #endregion Cancel

        #region Pause / Continue

        /// <summary>
        /// Pause backup
        /// </summary>
        public void Pause()
        {
            if (_processControl != null)
            {
                _processControl.Pause();
            }
        }

        /// <summary>
        /// Continue backup
        /// </summary>
        public void Continue()
        {
            if (_processControl != null)
            {
                _processControl.Continue();
            }
        }

        /// <summary>
        /// Call this method in your backup section to check
        /// cancel and pause
        /// </summary>
        public void CheckStopEvents()
        {
            if (_processControl != null)
            {
                _processControl.CheckStopEvents();
            }
        }

        #endregion Pause / Continue
    }
}
