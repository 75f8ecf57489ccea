/*
 * Exposes backup operations to a remote caller by overriding the GarraLiaService members and
 * passing the work to injected managers. ServiceConfig holds the account, save set, proxy and
 * credential settings; ServiceSaveSetManager runs per-save-set work and reports transfer state;
 * BrowserManager lists application groups; FileSystem checks paths. A successful Authenticate sets
 * the _isAuthenticated flag, and CheckAccess reads that flag at the start of every other operation
 * except GetAPIVersion and GetManualTaskId. Known conditions such as an unknown save set id, a
 * running transfer or an out-of-range retention become typed faults through CreateFaultException,
 * and other exceptions are rethrown through FaultExceptionFromException. Settings changes are
 * usually followed by ServiceConfig.SaveConfiguration so they persist.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using GarraLia.Communication.OAuth;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.OAuth;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using RalteZo.Backup.API.Fault;
using Unity;
using static RalteZo.Backup.API.ApiServiceHelper;

namespace RalteZo.Backup.API
{
    public class GarraLiaServiceImpl : GarraLiaService
    {
        /// <summary>
        /// Becomes true only when Authenticate reaches its last step, and becomes false when
        /// Authenticate fails with an error other than OAuthException; CheckAccess rejects every
        /// guarded call while it is false.
        /// </summary>
        private bool _isAuthenticated;

        /// <summary>
        /// Unity sets each [Dependency] property when it builds this object, and the methods below
        /// use these properties without checking them for null.
        /// </summary>
        [Dependency]
        public IServiceConfig ServiceConfig { get; set; }

        [Dependency]
        public IPreferencesManager AppPreferences { get; set; }

        [Dependency]
        public IMessage Message { get; set; }

        [Dependency]
        public IGroupBrowserManager BrowserManager { get; set; }

        [Dependency]
        public IServiceSaveSetManager ServiceSaveSetManager { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IServicePlatformFactory PlatformFactory { get; set; }

        [Dependency]
        public IOAuthProvider OAuthProvider { get; set; }

        /// <summary>
        /// Reads the file version of the assembly that defines IBackupService, which need not be
        /// the assembly holding this class.
        /// </summary>
        public override string GetAPIVersion()
        {
            var assembly = Assembly.GetAssembly(typeof(IBackupService));
            // FileVersionInfo reads the version resource of the file at assembly.Location on disk.
            return (FileVersionInfo.GetVersionInfo(assembly.Location)).FileVersion;
        }

        /// <summary>
        /// The order of steps matters: the workspace is stored first, then the OAuth token is saved
        /// into preferences before ServiceConfig.Authenticate runs. Save sets load here only when
        /// the machine is already configured; on a first setup, SetEncryptionPolicy loads them
        /// instead.
        /// </summary>
        public override void Authenticate(string workspace, string login, string password)
        {
            // A default product name is written only when none is set, so a name that is already
            // configured is kept.
            if (string.IsNullOrEmpty(ServiceConfig.ProductName))
            {
                ServiceConfig.ProductName = "GarroTia Pro - API";
            }

            try
            {
                AppPreferences.SetLocalPrefUserWorkspace(workspace);

                // Swaps the login and password for a token; an OAuthException from this call is
                // caught below and becomes an invalid-credential fault.
                var tokenCredentials = OAuthProvider.GetTokenFromCredentials(login, password);
                ServiceConfig.SetPreferencesOAuthToken(tokenCredentials);
                ServiceConfig.Authenticate();
                if (AppPreferences.LocalPref.IsConfigured)
                {
                    // The null argument is passed straight through to the save set manager.
                    ServiceSaveSetManager.LoadSaveSetsAsync(null);
                }

                // Reached only when every step above returned without throwing.
                _isAuthenticated = true;
            }
            catch (OAuthException)
            {
                // Bad credentials produce InvalidCredentialFault with the localized password-error
                // title rather than going through the generic conversion.
                throw CreateFaultException<InvalidCredentialFault>(Strings.access_passworderrortitle);
            }
            catch (Exception e)
            {
                // Clears access so that a session that was authenticated before is locked out
                // after this failed attempt.
                _isAuthenticated = false;
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// The rules depend on the account's current encryption mode. With no encryption yet, any
        /// policy except None is accepted and applied with the passphrase. With AUTO or MANUAL
        /// already set, the policy must equal the current mode, and Manual also needs a passphrase
        /// that passes CheckPassPhraseSignature. For example, an account in MANUAL mode asked for
        /// Auto gets EncryptionPolicyFault, and asked for Manual with a wrong passphrase gets
        /// InvalidCredentialFault. The casts rely on EncryptionPolicy and EncryptionMode sharing
        /// numeric values.
        /// </summary>
        public override void SetEncryptionPolicy(EncryptionPolicy policy, string passphrase)
        {
            CheckAccess();

            try
            {
                switch (ServiceConfig.UserInfo.Encryption.EncryptionMode)
                {
                    case GarraLia.RemotingSharedLib.Business.UserContent.EncryptionMode.None:
                        if (policy == EncryptionPolicy.None)
                        {
                            throw CreateFaultException<EncryptionPolicyFault>(Strings.encryption_policy_error);
                        }
                        ServiceConfig.SetUserEncryptionInfo((GarraLia.RemotingSharedLib.Business.UserContent.EncryptionMode)policy, passphrase);
                        break;
                    case GarraLia.RemotingSharedLib.Business.UserContent.EncryptionMode.AUTO:
                    case GarraLia.RemotingSharedLib.Business.UserContent.EncryptionMode.MANUAL:
                        if ((GarraLia.RemotingSharedLib.Business.UserContent.EncryptionMode)policy != ServiceConfig.UserInfo.Encryption.EncryptionMode)
                        {
                            throw CreateFaultException<EncryptionPolicyFault>(Strings.encryption_policy_error);
                        }

                        if (policy == EncryptionPolicy.Manual &&
                            !ServiceConfig.CheckPassPhraseSignature(passphrase))
                        {
                            throw CreateFaultException<InvalidCredentialFault>(Strings.encryption_passphrase_error);
                        }
                        break;
                    default:
                        break;
                }

                // Completes the first-time setup that Authenticate left undone: a Manual
                // passphrase is applied and the save sets are loaded.
                if (!AppPreferences.LocalPref.IsConfigured)
                {
                    if (policy == EncryptionPolicy.Manual)
                    {
                        ServiceConfig.SetUserEncryptionInfo((GarraLia.RemotingSharedLib.Business.UserContent.EncryptionMode)policy, passphrase);
                    }
                    ServiceSaveSetManager.LoadSaveSetsAsync(null);
                }
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Converts the stored mode to the public enum by numeric value, the reverse of the cast
        /// used in SetEncryptionPolicy.
        /// </summary>
        public override EncryptionPolicy GetEncryptionPolicy()
        {
            try
            {
                CheckAccess();
                // CheckAccess runs inside the try here, so its AccessDeniedFault also passes
                // through FaultExceptionFromException.
                return (EncryptionPolicy)ServiceConfig.UserInfo.Encryption.EncryptionMode;
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// The name is checked against the localized pattern before the try, so an invalid name
        /// produces InvalidSaveSetNameFault directly. Creation always uses Online storage and the
        /// DEFAULT type.
        /// </summary>
        public override SaveSet CreateSaveSet(string saveSetName)
        {
            CheckAccess();

            if (SaveSetNameIsInvalid(saveSetName))
            {
                throw CreateFaultException<InvalidSaveSetNameFault>(Strings.create_saveset_invalid_name);
            }

            try
            {
                ServiceConfig.CreateSaveSetForComputer(saveSetName, false, SaveSetStorageType.Online, string.Empty, SaveSetType.DEFAULT);
                ServiceConfig.SaveConfiguration();
                // The save set is found again by name, ignoring case, in a fresh list;
                // FirstOrDefault returns null when no name matches.
                return GetSaveSets().FirstOrDefault(s => string.Compare(s.Name, saveSetName, StringComparison.InvariantCultureIgnoreCase) == 0);
            }
            catch (Exception e)
            {
                // A server error with code SaveSetParamExist means the name is taken, and it
                // becomes DuplicateNameFault with the name formatted into the message.
                var ex = JumboExceptionType.FromException(e);
                if (ex != null && ex.ErrorCode == ServerError.SaveSetParamExist)
                {
                    throw CreateFaultException<DuplicateNameFault>(string.Format(Strings.create_saveset_already_exist, saveSetName));
                }
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Looks up the id in ServiceConfig's list through GetSaveSetElement, because the delete
        /// call needs both the id and the stored name.
        /// </summary>
        public override void DeleteSaveSet(long saveSetId)
        {
            CheckAccess();

            try
            {
                var saveSetElement = GetSaveSetElement(saveSetId);
                ServiceConfig.DeleteSaveSet(saveSetElement.Id, saveSetElement.Name);
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Returns only the id and name of each save set. The Select is not materialized, so the
        /// projection runs when the caller enumerates the result.
        /// </summary>
        public override IEnumerable<SaveSet> GetSaveSets()
        {
            CheckAccess();

            try
            {
                return ServiceConfig.GetSaveSets(true)
                    .Select(s => new SaveSet { Id = s.Id, Name = s.Name });
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Items in the Unknown state are left out, and state and type are mapped to the public
        /// enums by numeric value.
        /// </summary>
        public override IEnumerable<SelectionItem> GetBackupSelection(long saveSetId)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);

            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            try
            {
                return saveSet.GetSelectionsWithFilters()
                    .Where(s => s.State != SelectionItemState.Unknown)
                    .Select(s => new SelectionItem
                    {
                        Path = s.ItemPath,
                        SelectionState = (SelectionState)s.State,
                        Type = (ItemType)s.Type
                    });
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Replaces the whole selection of the save set. Validation is all-or-nothing: if any group
        /// is missing according to ApplicationGroupExists, or any file or directory is missing
        /// according to PathExists, PathNotFoundFault is thrown before anything changes.
        /// </summary>
        public override void SetBackupSelection(long saveSetId, IEnumerable<SelectionItem> newSelection)
        {
            try
            {
                CheckAccess();

                var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
                if (saveSet == null)
                {
                    throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
                }

                // Materializing the input once lets the existence check and the conversion below
                // go over the same items without enumerating the caller's sequence twice.
                var selectionList = newSelection.ToList();
                if (selectionList.Any(selectionItem => selectionItem.Type == ItemType.Group
                        ? !ApplicationGroupExists(selectionItem.Path)
                        : !PathExists(selectionItem.Path, selectionItem.Type)))
                {
                    throw CreateFaultException<PathNotFoundFault>(String.Empty);
                }

                // Directory paths are normalized through GetNormalizePath; file and group paths
                // are kept as given.
                var newSelectionItemsList = selectionList
                    .Select(s => new GarraLia.RemotingSharedLib.Business.SaveSetContent.SelectionItem
                    {
                        ItemPath = GetNormalizePath(s.Type, s.Path),
                        State = (SelectionItemState)s.SelectionState,
                        Type = (FileAttributeType)s.Type
                    }).Cast<ISelectionItem>().ToList();

                saveSet.SetBackupSelection(newSelectionItemsList);
                ServiceConfig.SaveConfiguration();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Refuses to start while the manager reports any transfer in progress, for any save set.
        /// When a backup does start, it runs under the manual task id, and the method returns once
        /// WaitOperationStarted ends.
        /// </summary>
        public override void Backup(long saveSetId)
        {
            CheckAccess();

            try
            {
                var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
                if (saveSet == null)
                {
                    throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
                }

                if(ServiceSaveSetManager.TransferInProgress)
                {
                    throw CreateFaultException<InvalidOperationFault>(Strings.unavailable_during_transfer);
                }

                saveSet.Backup(SharedConstants.ManualTaskId);
                WaitOperationStarted(saveSet, OperationType.Backup);
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Passes snapshot id 0, which RestorePrevious treats as the latest snapshot.
        /// </summary>
        public override void RestoreLatest(long saveSetId, IEnumerable<SelectionItem> selection, FileReplaceMode replaceMode, string restorePath)
        {
            RestorePrevious(saveSetId, selection, replaceMode, restorePath, 0);
        }

        public override void RestorePrevious(long saveSetId, IEnumerable<SelectionItem> selection, FileReplaceMode replaceMode, string restorePath, long snapshotId)
        {
            CheckAccess();

            try
            {
                var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
                if (saveSet == null)
                {
                    throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
                }

                if (ServiceSaveSetManager.TransferInProgress)
                {
                    throw CreateFaultException<InvalidOperationFault>(Strings.unavailable_during_transfer);
                }

                // Id 0 selects the last snapshot; any other id must match a snapshot in the list.
                // If none matches, snapshot is null and the method returns without restoring
                // anything and without a fault.
                var snapshot = snapshotId == 0 
                   ? saveSet.GetLastSnapshot()
                   : saveSet.GetSnapshotList().FirstOrDefault(s => s.Id == snapshotId);

                if (snapshot != null)
                {
                    // IsManualPath is true only when a restore path is given. replaceMode maps to
                    // RestoreRule by numeric value, and permissions are always requested on
                    // restore.
                    var restoreOptions = new RestoreOptions
                    {
                        IsManualPath = !String.IsNullOrEmpty(restorePath),
                        RestoreRule = (RestoreRule)replaceMode,
                        SnapshotId = snapshot.Id,
                        IsDisconnected = snapshot.IsDisconnected,
                        SnapshotHash = snapshot.Hash,
                        SavePermissions = saveSet.SavePermissions,
                        RestorePermissions = true
                    };

                    // An empty selection means everything that snapshot recorded as its backup
                    // selection is restored.
                    if (!selection.Any())
                    {
                        restoreOptions.Selection = GetRestoreSelection(saveSet, snapshot);
                    }
                    else
                    {
                        // Directory items become Folder and every other type, groups included,
                        // becomes File.
                        restoreOptions.Selection = selection.Select(s => new GarraLia.RemotingSharedLib.Business.SaveSetContent.SelectionItem(s.Path, s.Type == ItemType.Directory ? FileAttributeType.Folder : FileAttributeType.File)).ToList<ISelectionItem>();
                    }

                    saveSet.Restore(restorePath, restoreOptions);
                    WaitOperationStarted(saveSet, OperationType.Restore);
                }
            }
            catch (DataBaseException)
            {
                throw CreateFaultException<InvalidOperationFault>(Strings.retrieve_database_error_title);
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// While any transfer is running, the result is InProgress, typed as Backup when this save
        /// set reports a backup and as Restore otherwise. With no transfer, the report with the
        /// latest BeginTime is used, and the method returns null when there are no reports.
        /// </summary>
        public override OperationInfo GetLastOperationInfo(long saveSetId)
        {
            CheckAccess();

            try
            {
                var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
                if (saveSet == null)
                {
                    throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
                }

                if (ServiceSaveSetManager.TransferInProgress)
                {
                    return new OperationInfo
                    {
                        Result = OperationResult.InProgress,
                        Type = saveSet.CheckForBackup() ? OperationType.Backup : OperationType.Restore,
                    };
                }

                var reportInfos = saveSet.GetReportInfos();
                if (reportInfos.Any())
                {
                    var reportInfo = reportInfos.OrderByDescending(r => r.BeginTime).FirstOrDefault();

                    if (reportInfo != null)
                    {
                        // new DateTime(long) reads BeginTime and EndTime as tick counts.
                        return new OperationInfo
                        {
                            ReportId = reportInfo.Id,
                            BeginTime = new DateTime(reportInfo.BeginTime),
                            EndTime = new DateTime(reportInfo.EndTime),
                            Type = reportInfo.ReportOperationType == ReportOperationType.Backup ? OperationType.Backup : OperationType.Restore,
                            Result = GetResultFromReportInfo(reportInfo)
                        };
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Opens a browser session at virtualPath, reads the batch GetNextGroupItems returns, and
        /// always closes the session in the finally block. Any error, including one from opening
        /// the session, becomes InvalidGroupFault carrying the exception message.
        /// </summary>
        public override IEnumerable<ApplicationGroupItem> GetApplcationGroupItems(string virtualPath)
        {
            CheckAccess();

            var result = new List<ApplicationGroupItem>();

            try
            {
                var groupBrowser = BrowserManager;
                var browserIndex = groupBrowser.StartLoadingGroup(virtualPath);

                try
                {
                    var items = groupBrowser.GetNextGroupItems(browserIndex, 0)
                        .Select(group => new ApplicationGroupItem
                        {
                            Title = group.FileName,
                            VirtualPath = group.VirtualPath
                        });
                    
                    // AddRange runs the lazy projection while the session is still open;
                    // enumerating it after StopLoadingGroup would read from a closed session.
                    result.AddRange(items);
                }
                finally
                {
                    groupBrowser.StopLoadingGroup(browserIndex);
                }
            }
            catch (Exception ex)
            {
                throw CreateFaultException<InvalidGroupFault>(ex.Message);
            }

            return result;
        }

        public override IEnumerable<ScheduleTask> GetBackupScheduleTasks(long saveSetId)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }
            try
            {
                // Tasks are sorted by their Order field, and ToList forces the conversion inside
                // the try so that conversion errors are caught.
                return saveSet.GetScheduleTasks()
                    .OrderBy(p => p.Order)
                    .Select(ApiServiceHelper.Convert)
                    .ToList();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// A null list, or a list in which any task fails Validate, leaves convertedTasks null, and
        /// the method returns without changing anything or raising a fault. Otherwise Order is
        /// renumbered from 1 in the caller's order, so three tasks get orders 1, 2 and 3.
        /// </summary>
        public override void SetBackupScheduleTasks(long saveSetId, IEnumerable<ScheduleTask> tasks)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            List<IScheduleTask> convertedTasks = null;
            try
            {
                if (tasks != null)
                {
                    if (tasks.All(p => p.Validate()))
                    {
                        convertedTasks = tasks.Select(ApiServiceHelper.Convert).ToList();
                    }
                }

                if (convertedTasks == null)
                {
                    return;
                }
                int order = 1;

                foreach (var task in convertedTasks)
                {
                    task.Order = order++;
                }

                // The save set's preferences are saved first, and then the renumbered tasks
                // replace the existing schedule.
                saveSet.SavePreferences();
                saveSet.SetScheduleTasks(convertedTasks);
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// The total comes from the user's maximum space; the used size and file count come from
        /// the Online storage report.
        /// </summary>
        public override StorageInfo GetStorageInfo()
        {
            CheckAccess();

            try
            {
                var storageInfo = ServiceConfig.GetStorageInfo(SaveSetStorageType.Online);
                return new StorageInfo
                {
                    TotalSize = ServiceConfig.UserInfo.Storage.MaximumSpace,
                    SizeInUse = storageInfo.StorageUsed,
                    FilesCount = storageInfo.BackupFileCount
                };
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// The two checks are independent, so when both a backup and a restore are running, both
        /// are cancelled; when neither is running, nothing happens.
        /// </summary>
        public override void CancelOperation(long saveSetId)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            try
            {
                if (saveSet.CheckForBackup())
                {
                    saveSet.CancelBackup();
                }

                if (saveSet.CheckForRestore())
                {
                    saveSet.CancelRestore();
                }
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Pauses through the manager as a whole; no save set is chosen.
        /// </summary>
        public override void PauseOperation()
        {
            CheckAccess();

            try
            {
                ServiceSaveSetManager.Pause();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Resumes through the manager as a whole, the counterpart of PauseOperation.
        /// </summary>
        public override void ContinueOperation()
        {
            CheckAccess();

            try
            {
                ServiceSaveSetManager.Continue();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// The null check comes before CheckAccess, so a null argument produces
        /// InvalidProxyParametersFault even without authentication. The method returns what
        /// ChangeProxySettings returns, and the configuration is saved only when that result is
        /// true.
        /// </summary>
        public override bool SetProxyParameters(ProxyParameters parameters)
        {
            if (parameters == null)
            {
                throw CreateFaultException<InvalidProxyParametersFault>("Missing parameters");
            }
            CheckAccess();

            try
            {
                if(ServiceConfig.ChangeProxySettings(parameters.UseProxy, parameters.HostName, parameters.TcpPort, parameters.UserName, parameters.Password, parameters.Domain))
                {
                    ServiceConfig.SaveConfiguration();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        public override ProxyParameters GetProxyParameters()
        {
            CheckAccess();

            try
            {
                // The stored proxy password is decrypted with PlatformFactory.Crypto.LocalDecrypt
                // before it is returned.
                var ap = AppPreferences;
                return new ProxyParameters
                {
                    UseProxy = ap.LocalPref.UseProxy,
                    HostName = ap.LocalPref.ProxyHostName,
                    TcpPort = ap.LocalPref.ProxyTCPPort,
                    UserName = ap.LocalPref.ProxyUserName,
                    Password = PlatformFactory.Crypto.LocalDecrypt(ap.LocalPref.ProxyPassword),
                    Domain = ap.LocalPref.ProxyDomain
                };

            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }

        }

        /// <summary>
        /// Retention must be between 1 and 999: 0 or 1000 produces ArgumentOutOfRangeFault.
        /// Retention is stored as SnapshotDeletionDelay, the same value SetTaskRetention changes
        /// for the manual task. The save set's preferences are saved before the global
        /// configuration.
        /// </summary>
        public override void SetBackupOptions(long saveSetId, BackupOptions options)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            if (options.Retention <= 0 || options.Retention > 999)
            {
                throw CreateFaultException<ArgumentOutOfRangeFault>(String.Empty);
            }

            try
            {
                var p = saveSet.SaveSetPreferences;
                p.SnapshotDeletionDelay = options.Retention;
                p.SaveHiddenFiles = options.SaveHiddenFiles;
                p.SaveOpenFiles = options.SaveOpenFiles;
                p.SaveSystemFiles = options.SaveSystemFiles;
                // The run flag follows the script text, so passing an empty script turns that
                // script off.
                p.RunScriptBefore = !String.IsNullOrEmpty(options.ScriptBefore);
                p.ScriptBefore = options.ScriptBefore;
                p.RunScriptAfter = !String.IsNullOrEmpty(options.ScriptAfter);
                p.ScriptAfter = options.ScriptAfter;

                saveSet.SavePreferences();
                ServiceConfig.SaveConfiguration();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Mirrors SetBackupOptions: a script is returned only when its run flag is set, and an
        /// empty string is returned otherwise.
        /// </summary>
        public override BackupOptions GetBackupOptions(long saveSetId)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            try
            {
                var p = saveSet.SaveSetPreferences;

                return new BackupOptions
                       {
                           Retention = p.SnapshotDeletionDelay,
                           SaveHiddenFiles = p.SaveHiddenFiles,
                           SaveOpenFiles = p.SaveOpenFiles,
                           SaveSystemFiles = p.SaveSystemFiles,
                           ScriptBefore = p.RunScriptBefore ? p.ScriptBefore : String.Empty,
                           ScriptAfter = p.RunScriptAfter ? p.ScriptAfter : String.Empty
                       };
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// For a file or directory, checkExists chooses the check: the path must exist, or else it
        /// must only be rooted. For a group, existence is checked only when asked, and the path is
        /// kept without normalization. The new item is merged into the current selection, and the
        /// configuration is saved.
        /// </summary>
        public override void AddToBackupSelection(long saveSetId, ItemType itemType, string path, SelectionState selectionState, bool checkExists)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            GarraLia.RemotingSharedLib.Business.SaveSetContent.SelectionItem newSelectionItem = null;

            switch (itemType)
            {
                case ItemType.File:
                case ItemType.Directory:
                    if (checkExists)
                    {
                        if (!PathExists(path, itemType))
                        {
                        throw CreateFaultException<PathNotFoundFault>(String.Empty);
                    }
                    }
                    else
                    {
                        // Path.IsPathRooted can throw ArgumentException for a malformed path; that
                        // case also becomes InvalidPathFault.
                        try
                        {
                            if (!Path.IsPathRooted(path))
                            {
                                throw CreateFaultException<InvalidPathFault>(String.Empty);
                            }
                        }
                        catch (ArgumentException)
                        {
                            throw CreateFaultException<InvalidPathFault>(String.Empty);
                        }
                    }
                    newSelectionItem = new GarraLia.RemotingSharedLib.Business.SaveSetContent.SelectionItem
                    {
                        ItemPath = GetNormalizePath(itemType, path),
                        State = (SelectionItemState)selectionState,
                        Type = itemType == ItemType.File ? FileAttributeType.File : FileAttributeType.Folder
                    };
                    break;
                case ItemType.Group:
                    if (checkExists && !ApplicationGroupExists(path))
                    {
                        throw CreateFaultException<GroupNotFoundFault>(path);
                    }
                    newSelectionItem = new GarraLia.RemotingSharedLib.Business.SaveSetContent.SelectionItem
                    {
                        ItemPath = path,
                        State = (SelectionItemState)selectionState,
                        Type = FileAttributeType.ApplicationGroup 
                    };
                    break;
            }

            try
            {
                // Union adds the new item to the current selection and leaves it out only when an
                // equal item is already present.
                var newSelectionItemsList = saveSet.GetSelectionsWithFilters().Union(new[] { newSelectionItem, }).ToList();
                saveSet.SetBackupSelection(newSelectionItemsList);
                ServiceConfig.SaveConfiguration();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Removes every entry whose path equals the given path either as given or in normalized
        /// directory form, so the caller does not need to pass the item type. Removing a path that
        /// is not in the selection still rewrites the selection and saves the configuration.
        /// </summary>
        public override void RemoveFromBackupSelection(long saveSetId, string path)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            try
            {
                var newSelectionItemsList = saveSet.GetSelectionsWithFilters()
                    .Where(s => !s.ItemPath.PathEquals(GetNormalizePath(ItemType.File, path)) &&
                                !s.ItemPath.PathEquals(GetNormalizePath(ItemType.Directory, path))).ToList();
                saveSet.SetBackupSelection(newSelectionItemsList);
                ServiceConfig.SaveConfiguration();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        public override void AddOrUpdateCredential(Credential credential)
        {
            CheckAccess();

            try
            {

                // The existing identity is matched by domain and user name, ignoring case; reusing
                // its Id keeps the path identities already linked to it.
                var ic = FindCredential(credential.Domain, credential.UserName);
                var imp = new ImpersonationCredentials
                    {
                        Domain = credential.Domain,
                        UserName = credential.UserName,
                        Password = credential.Password,
                        Id = ic != null ? ic.Id : Guid.NewGuid()
                    };

                // A new identity gets a new Guid, and each path below is linked to it through that
                // Id.
                ServiceConfig.AddOrUpdateKnownIdentity(imp);

                // Paths are only added or updated; paths linked before but missing from the new
                // list stay linked.
                foreach (var p in credential.Paths)
                {
                    var i = new PathCredentials
                    {
                        CredentialsId = imp.Id,
                        Path = p
                    };

                    ServiceConfig.AddOrUpdatePathIdentity(i);
                }

                ServiceConfig.SaveConfiguration();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Unlinks every path identity that points to the matched identity, then removes the
        /// identity itself. With no match, only the configuration is saved.
        /// </summary>
        public override void RemoveCredential(Credential credential)
        {
            CheckAccess();

            try
            {
                var identity = FindCredential(credential.Domain, credential.UserName);

                if (identity != null)
                {
                    foreach (var p in ServiceConfig.GetPathIdentities().Where(pi => pi.CredentialsId == identity.Id))
                    {
                        ServiceConfig.RemovePathIdentity(p);
                    }

                    ServiceConfig.RemoveKnownIdentity(identity);
                }

                ServiceConfig.SaveConfiguration();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Passwords are always returned blank, and each identity lists the paths whose
        /// CredentialsId equals its Id. The Select is lazy, so it runs when the caller enumerates
        /// the result.
        /// </summary>
        public override IEnumerable<Credential> GetCredentials()
        {
            CheckAccess();

            try
            {
                var paths = ServiceConfig.GetPathIdentities();

                return ServiceConfig.GetKnownIdentities()
                    .Select(ki => new Credential
                    {
                        Domain = ki.Domain,
                        UserName = ki.UserName,
                        Paths = paths.Where(p => p.CredentialsId == ki.Id).Select(p => p.Path).ToList(),
                        Password = ""
                    });
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// ToList forces the projection inside the try so that errors reading snapshots are caught.
        /// </summary>
        public override IEnumerable<Snapshot> GetSnapshots(long saveSetId)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            try
            {
                return saveSet.GetSnapshotList().Select(snapshot => new Snapshot()
                {
                    Id = snapshot.Id,
                    CreationDate = snapshot.CreationDate,
                    TaskId = snapshot.TaskId
                }).ToList();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Guid.Empty is read as the manual task, so it returns the snapshots taken under
        /// SharedConstants.ManualTaskId.
        /// </summary>
        public override IEnumerable<Snapshot> GetSnapshotsByTask(long saveSetId, Guid task)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            try
            {
                return saveSet.GetSnapshotList()
                    .Where(s => task == Guid.Empty ? s.TaskId == SharedConstants.ManualTaskId : s.TaskId == task)
                    .Select(snapshot => new Snapshot
                    {
                        Id = snapshot.Id,
                        CreationDate = snapshot.CreationDate,
                        TaskId = snapshot.TaskId
                    }).ToList();
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Retention must be between 1 and 999. The manual task id, or Guid.Empty, sets the save
        /// set's SnapshotDeletionDelay and saves it. Any other id must match a schedule task, whose
        /// MaxSnapshot is updated in the list before the whole list is written back; an unknown id
        /// produces InvalidScheduleTaskIdFault.
        /// </summary>
        public override void SetTaskRetention(long saveSetId, Guid taskId, int retention)
        {
            CheckAccess();

            if (retention <= 0 || retention > 999)
            {
                throw CreateFaultException<ArgumentOutOfRangeFault>(String.Empty);
            }

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            try
            {
                if (taskId == SharedConstants.ManualTaskId || taskId == Guid.Empty)
                {
                    saveSet.SaveSetPreferences.SnapshotDeletionDelay = retention;
                    saveSet.SavePreferences();
                    ServiceConfig.SaveConfiguration();
                }
                else
                {
                    var tasks = saveSet.GetScheduleTasks().ToList();

                    var task = tasks.FirstOrDefault(t => t.Id == taskId);
                    if (task == null)
                    {
                        throw CreateFaultException<InvalidScheduleTaskIdFault>(String.Empty);
                    }

                    task.MaxSnapshot = retention;
                    saveSet.SetScheduleTasks(tasks);
                }
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        /// <summary>
        /// Reads the same values SetTaskRetention writes: SnapshotDeletionDelay for the manual or
        /// empty id, otherwise the matching task's MaxSnapshot.
        /// </summary>
        public override int GetTaskRetention(long saveSetId, Guid taskId)
        {
            CheckAccess();

            var saveSet = ServiceSaveSetManager.GetSaveSet(saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }

            try
            {
                if (taskId == SharedConstants.ManualTaskId || taskId == Guid.Empty)
                {
                    return saveSet.SaveSetPreferences.SnapshotDeletionDelay;
                }

                var tasks = saveSet.GetScheduleTasks().ToList();

                var task = tasks.FirstOrDefault(t => t.Id == taskId);
                if (task == null)
                {
                    throw CreateFaultException<InvalidScheduleTaskIdFault>(String.Empty);
                }

                return task.MaxSnapshot;
            }
            catch (Exception e)
            {
                throw FaultExceptionFromException(e);
            }
        }

        public override Guid GetManualTaskId()
        {
            return SharedConstants.ManualTaskId;
        }

        /// <summary>
        /// Every fault message in this class comes from this shared LocalizedStrings instance.
        /// </summary>
        private LocalizedStrings Strings
        {
            get { return LocalizedStrings.Instance; }
        }

        /// <summary>
        /// A name is invalid when the localized pattern does not match it; RegexOptions.Compiled
        /// asks the regex engine to compile that pattern.
        /// </summary>
        private bool SaveSetNameIsInvalid(string saveSetName)
        {
            return !Regex.IsMatch(saveSetName, Strings.saveSet_NameMatchingExpression, RegexOptions.Compiled);
        }

        /// <summary>
        /// Searches ServiceConfig's save set list rather than ServiceSaveSetManager, and throws
        /// UnknownSaveSetFault when the id is absent.
        /// </summary>
        private SaveSetElement GetSaveSetElement(long saveSetId)
        {
            var saveSet = ServiceConfig.GetSaveSets(true).FirstOrDefault(s => s.Id == saveSetId);
            if (saveSet == null)
            {
                throw CreateFaultException<UnknownSaveSetFault>(String.Empty);
            }
            return saveSet;
        }

        /// <summary>
        /// Only File and Directory are checked; any other type returns false. An exception from the
        /// file system becomes PathNotFoundFault carrying its message.
        /// </summary>
        private bool PathExists(string path, ItemType type)
        {
            try
            {
                switch (type)
                {
                    case ItemType.File:
                        return FileSystem.File.Exists(false, path);
                    case ItemType.Directory:
                        return FileSystem.Directory.Exists(false, path);
                }
            }
            catch (Exception ex)
            {
                throw CreateFaultException<PathNotFoundFault>(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Walks the group tree down from the root. At each level it takes the first item whose
        /// normalized virtual path starts the normalized target, then reopens the browser on that
        /// item. For a target of A/B/C, the root yields A, then A/B, then A/B/C, which ends the
        /// loop, and the result is true. The result is false when no item at some level fits. The
        /// exit test compares raw strings, while the prefix test uses normalized paths.
        /// </summary>
        private bool ApplicationGroupExists(string groupPath)
        {
            try
            {
                var groupBrowser = BrowserManager;
                var browserIndex = groupBrowser.StartLoadingGroup(String.Empty);
                GroupItem foundedGroup;

                try
                {
                    do
                    {
                        foundedGroup = groupBrowser.GetNextGroupItems(browserIndex, 0)
                                    .FirstOrDefault(g => groupPath.NormalizePath().PathStartsWith(g.VirtualPath.NormalizePath()));
                        if (foundedGroup != null)
                        {
                            // The session at the current level is closed before the next one
                            // opens, and the finally block closes whichever session is open last.
                            groupBrowser.StopLoadingGroup(browserIndex);
                            browserIndex = groupBrowser.StartLoadingGroup(foundedGroup.VirtualPath);
                        }
                    } while ((foundedGroup != null) && (foundedGroup.VirtualPath != groupPath));
                }
                finally
                {
                    groupBrowser.StopLoadingGroup(browserIndex);
                }
                return foundedGroup != null;
            }
            catch (Exception ex)
            { 
                throw CreateFaultException<GroupNotFoundFault>(ex.Message);
            }
        }

        /// <summary>
        /// Only non-empty Directory paths are normalized; file, group and empty paths are returned
        /// unchanged.
        /// </summary>
        private static string GetNormalizePath(ItemType type, string path)
        {
            return type == ItemType.Directory && !String.IsNullOrEmpty(path) ? path.NormalizePath() : path;
        }

        /// <summary>
        /// Used as the first guard in every protected method, and throws AccessDeniedFault until
        /// Authenticate has succeeded.
        /// </summary>
        private void CheckAccess()
        {
            if (!_isAuthenticated)
            {
                throw CreateFaultException<AccessDeniedFault>(String.Empty);
            }
        }

        /// <summary>
        /// Succeeded takes priority; the Warning flag is read only for reports that did not
        /// succeed, giving SucceededWithWarning or Failed.
        /// </summary>
        private OperationResult GetResultFromReportInfo(IReportInfo reportInfo)
        {
            if (reportInfo.Succeeded)
            {
                return OperationResult.Succeeded;
            }
            return reportInfo.Warning ? OperationResult.SucceededWithWarning : OperationResult.Failed;
        }

        private List<ISelectionItem> GetRestoreSelection(IServiceSaveSet serviceSaveSet, SnapshotElement snapshot)
        {
            // The snapshot must be loaded into the save set first, so that GetBackupSelections
            // then returns the selection recorded in that snapshot.
            serviceSaveSet.LoadSnapshot(null, snapshot.Id, snapshot.Hash);
            return serviceSaveSet.GetBackupSelections().ToList();
        }

        private void WaitOperationStarted(IServiceSaveSet serviceSaveSet, OperationType type)
        {
            // The wait ends as well once no transfer is queued or running: a backup or restore
            // that ended before it was looked at, or was cancelled before it ran, is never seen
            // running.
            while (ServiceSaveSetManager.TransferInProgress)
            {
                // Stops as soon as this save set reports the expected kind of operation running.
                // The loop has no timeout, and it spins with Thread.SpinWait(5) between checks.
                if ((type == OperationType.Backup && serviceSaveSet.CheckForBackup()) ||
                    (type == OperationType.Restore && serviceSaveSet.CheckForRestore()))
                {
                    break;
                }

                Thread.SpinWait(5);
            }
        }

        /// <summary>
        /// Matches both domain and user name with current-culture, case-insensitive comparison, and
        /// returns null when no known identity fits.
        /// </summary>
        private ImpersonationCredentials FindCredential(string domain, string userName)
        {
            return ServiceConfig.GetKnownIdentities().
                FirstOrDefault(ki => String.Compare(ki.Domain, domain, StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(ki.UserName, userName, StringComparison.CurrentCultureIgnoreCase) == 0);
        }
    }
}
