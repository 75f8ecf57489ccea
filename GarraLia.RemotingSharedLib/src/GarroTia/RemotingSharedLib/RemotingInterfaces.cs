/*
 * Declares the contracts of this remoting library: messaging and progress callbacks, logging,
 * pause and cancel control, an application event log, disk analysis and the large IRemotingClient
 * surface, plus device event codes. None of the interfaces carries code. Their shapes line up so
 * that methods taking (object, TArgs) can be attached directly as handlers to the events declared
 * beside them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Utils;

namespace GarroTia.RemotingSharedLib
{
    #region Interfaces

    /// <summary>
    /// Each progress method has the (object, ProgressEventArgs) handler shape, so an implementation
    /// can be subscribed straight to a progress event. Identifier is read-only.
    /// </summary>
    public interface IMessage
    {
        string Identifier { get; }
        void RaiseMessageEvent(MessageEventArgs e);
        void BackupProgressRaise(object sender, ProgressEventArgs e);
        void RestoreProgressRaise(object sender, ProgressEventArgs e);
        void SynchroProgressRaise(object sender, ProgressEventArgs e);
        void UpdateProgressRaise(object sender, ProgressEventArgs e);
        void RaiseCountBackupSelectionProgress(object sender, ProgressEventArgs e);
    }

    /// <summary>
    /// Info and Warn take a format string and its arguments. Error puts the exception first so that
    /// the params array stays last, as C# requires.
    /// </summary>
    public interface ILogService
    {
        void Info(String format, params object[] parameters);
        void Warn(String format, params object[] parameters);
        void Error(Exception ex, String format, params object[] parameters);
    }

    /// <summary>
    /// AutoStopTime is nullable and settable. CheckStopEvents can be called with no argument, which
    /// passes a timeout of 0, and Cancel reports through its flag whether the user asked for it.
    /// </summary>
    public interface IProcessControl
    {
        bool IsPaused { get; }
        DateTime? AutoStopTime { get; set; }
        void Cancel(bool cancelledByUser);
        void Pause();
        void Continue();
        void CheckStopEvents(long timeout = 0);
    }

    /// <summary>
    /// EventAdded uses the plain EventHandler shape, so IRemotingClient.RaiseEventAdded(object,
    /// EventArgs) fits it as a handler. GetEvents takes a start date and a list of save sets to
    /// include.
    /// </summary>
    public interface IApplicationEventLogger
    {
        IList<ApplicationEvent> GetEvents(DateTime fromDate, IList<ISaveSetExt> include);
        void AddEvent(ApplicationEvent appEvent);
        event EventHandler EventAdded;
    }

    /// <summary>
    /// Each Count method takes the same FileFilter array as its matching list method, so a count
    /// and a list can be requested with one filter set. The virtual machine query takes a single
    /// filter instead.
    /// </summary>
    public interface IDiskAnalyser : IDisposable
    {
        void Cancel();

        void CloseAllConnections();

        /// <summary>
        /// Analyse the selection by saving the results in the cache file/database
        /// </summary>
        /// <param name="cancelled">Says if the process has been cancelled</param>
        void AnalyseSelection(IEnumerable<FileFilter> fileFilters, out bool cancelled);

        /// <summary>
        /// Gets the analysis result by applying the filters on the cache file/database.
        /// Filters can be: extensions including/excluding
        /// </summary>
        IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);

        IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);

        IList<AnalysisResultVirtualMachineItem> GetVirtualMachineAnalysisResult(FileFilter filter);

        long GetFilesAnalysisCount(FileFilter[] filters);

        long GetFoldersAnalysisCount(FileFilter[] filters);

        int GetFoldersFilesCount();
    }
    #endregion

    /// <summary>
    /// Combines the messaging, proxy and config contracts with save set access, events and many
    /// server commands. The Raise and *Ended methods that take (object, TArgs) match the handler
    /// shape of events declared here, so they can be subscribed directly.
    /// </summary>
    public interface IRemotingClient : IMessage, IRemotingProxy, IRemotingConfig
    {
        IRemotingSaveSet GetRemotingSaveSet(long saveSetID);
        IRemotingSaveSetManager SaveSetServerManager { get;}
        IList<IRemotingSaveSet> SaveSets { get; }
        ISaveSetPreferences DefaultSaveSetPreferences { get; }
        bool StartupLaunch { get; set; }
        void RaiseOnRestartNeeded();
        void RaiseOnAuthenticationException();
        void LoadExistingSaveSets();
        void InitRemotingClient();
        void RegisterOperationHandler();
        void UnregisterOperationHandler();
        void SavePreferences();

        #region Events

        event ProgressScanHandler onUISelectionFilesSizeScanProgress;
        event ProgressTransferHandler onUIBackupProgress;
        event ProgressTransferHandler onUIRestoreProgress;
        event ProgressTransferHandler onUISyncProgress;
        event ProgressTransferHandler onUIUpdateProgress;
        event MessageEventHandler onUIMessageEvent;
        event EventHandler onUIBackupEnded;
        event EventHandler onUIRestoreEnded;
        event EventHandler onUISyncEnded;
        event EventHandler onRestartNeeded;
        event EventHandler onAuthenticationException;
        event EventHandler<NetworkShareCredentialsNeededEventArgs> onNetworkShareCredentialsNeeded;
        event EventHandler<SearchResultEventArgs> onSearchResult;
        event EventHandler<SearchCompleteEventArgs> onSearchComplete;
        event EventHandler<FileChangedEventArgs> onFileChanged;
        event EventHandler<UserValidationNeededEventArgs> onUserValidationNeeded;
        event EventHandler<SimpleProgressEventArgs> onReportDownload;
        event EventHandler<EventArgs> OnEventAdded;
        event EventHandler<EventArgs> OnDevicesChanged;
        event EventHandler<SelectionAnalysisCompleteEventArgs> onSelectionAnalysisComplete;
        event EventHandler<SynchronisationEventArgs> onSynchronisation;
        event EventHandler<BreadUpdatedEventArgs> onBreadUpdated;

        #endregion

        #region RemotingClientIDS delegates

        void BackupEnded(object sender, EventArgs e);
        void RestorationEnded(object sender, EventArgs e);
        void SyncEnded(object sender, EventArgs e);

        #region Delegates Event

        #region Management event

        /// <summary>
        /// ref lets the method replace the args object, so the caller must read e again after the
        /// call instead of keeping the old reference.
        /// </summary>
        void RaiseOnNetworkShareCredentialsNeeded(ref NetworkShareCredentialsNeededEventArgs e);

        void RaiseOnFileChanged(FileChangedEventArgs e);

        void RaiseOnUserValidationNeeded(ref UserValidationNeededEventArgs e);

        void RaiseBreadUpdated(BreadUpdatedEventArgs e);

        #endregion

        #region Search event
        /// <summary>
        /// Search has an overload narrowed by an int save set id. RaiseSearchResult and
        /// RaiseSearchComplete have the handler shape of onSearchResult and onSearchComplete.
        /// </summary>
        void Search(string searchText);
        void Search(string searchText, int savesetId);
        void CancelSearch();
        void RaiseSearchResult(object sender, SearchResultEventArgs e);
        void RaiseSearchComplete(object sender, SearchCompleteEventArgs e);
        #endregion
        #region Report event
        void RaiseReportDownload(object sender, SimpleProgressEventArgs e);
        #endregion
        #endregion

        ///<summary>
        /// Returns true if there are pending or active file transfers. 
        /// Should be always called before disconnection.
        ///</summary>
        bool CheckActiveOrPendingTransfer();
        void StandByScheduler();
        void StartScheduler();
        void PauseAll();
        void ResumeAll();

        void SaveDiagnosticTestReport(string report);
        void RaiseEventAdded(object sender, EventArgs e);
        void CheckSoftwareInstallInfos();
        void RaiseSelectionAnalysisComplete(object sender, SelectionAnalysisCompleteEventArgs e);
        void RaiseSynchronisation(SynchronisationEventArgs e);

        #endregion

        /// <summary>
        /// Both asynchronous members return Tasks that callers must await to get the result or
        /// observe any exception.
        /// </summary>
        Task<DiskUsageInfo> GetDiskUsageAsync(string path);
        Task<IImportConfigResult> ImportConfigurationAsync(Stream stream);

        IRemotingSaveSet FindSaveSet(string saveSetName);
        IRemotingSaveSet CreateDummyRemotingSaveSet();
        void RenameSaveSet(long saveSetId, string newName);
        bool IsServerPaused { get; }
        void PauseServer();
        void ContinueServer();
        void ShutdownNow();
        void ShutdownAbort();
        /// <summary>
        /// MTU values are plain ints: one preferred value and one read from the connected adapter,
        /// and the setter writes the adapter value.
        /// </summary>
        int GetPreferredMtu();
        int GetConnectedAdapterMtu();
        void SetConnectedAdapterMtu(int mtu);
        ReportStatusInfo GetReportStatusInfo();

        IEnumerable<VolumeInformations> GetDisksAndVolumes();
        void SetDriveWatchers();
        Business.Filesystem.DirectoryItem GetFolderInfo(string path);
        bool IsFolderWritable(string path);
        IList<string> VssRestorableGroups { get; }
        string EncryptPasswordByPassPhrase(string text);
        string DecryptPasswordByPassPhrase(string text);
    }

    public interface IOoTweaking
    {
        bool Poll();
        void SetRequestReplay(int count);
        void SetMaintenanceMode(bool maintenanceMode);
    }

    /// <summary>
    /// Seven consecutive values run from 0x8000 to 0x8006. Casting any other integer yields an
    /// unnamed DeviceEvent rather than an error, so a switch over it needs a default branch.
    /// </summary>
    public enum DeviceEvent
    {
        Arrival = 0x8000,
        QueryRemove = 0x8001,
        QueryRemoveFailed = 0x8002,
        RemovePending = 0x8003,
        RemoveComplete = 0x8004,
        Specific = 0x8005,
        Custom = 0x8006,
    }
}
