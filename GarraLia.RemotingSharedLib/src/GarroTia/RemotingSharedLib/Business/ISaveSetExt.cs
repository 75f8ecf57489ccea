using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Communication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Remoting.Messaging;

namespace GarroTia.RemotingSharedLib.Business
{
    /// <summary>
    /// Server-side saveset with preferences, transfer control and analysis.
    /// </summary>
    public interface ISaveSetExt : ISaveSet
    {
        IUserInfo UserInfo { get; }
        IRemotingConfig RemotingConfig { get; }

        void SetPreferences(ISaveSetPreferences preferences);
        ISaveSetPreferences GetPreferences();

        bool IsBackupOffline { get; }

        ISaveSetPreferences SaveSetPreferences { get; }
        IApplicationPreferences ApplicationPreferences { get; }
        /// <summary>
        /// Handle on the running operation, if there is one.
        /// </summary>
        IProcessControl CurrentProcess { get; }

        /// <summary>
        /// Pour raisons techniques ce code doit retourner immediatement et rapporte le status via IMessageClient client
        /// /!\ Le client est responsable du dispose de l'objet reçu.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="taskId"></param>
        /// <param name="storageLimited"></param>
        [OneWay]
        void Backup(IMessage client, Guid taskId, bool storageLimited);

        /// <summary>
        /// Pour raisons techniques ce code doit retourner immediatement et rapporte le status via IMessageClient client
        /// /!\ Le client est responsable du dispose de l'objet reçu.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="restorePath"></param>
        /// <param name="restoreOptions"></param>
        [OneWay]
        void Restore(IMessage client, string restorePath, RestoreOptions restoreOptions);

        /// <summary>
        /// Returns whether the transfer finished within the timeout.
        /// </summary>
        bool WaitTransferEnd(int timeout);

        /// <summary>
        /// Pour raisons techniques ce code doit retourner immediatement et rapporte le status via IMessageClient client
        /// /!\ Le client est responsable du dispose de l'objet reçu.
        /// </summary>
        /// <param name="selections"></param>
        /// <param name="client"></param>
        /// <param name="fileFilters"></param>
        [OneWay]
        void AnalyzeSelection(IList<ISelectionItem> selections, IRemotingClient client, IEnumerable<FileFilter> fileFilters);
        /// <summary>
        /// Blocking overload that returns the counters directly, without progress callbacks.
        /// </summary>
        IDictionary<SelectionAnalysisCounterType, long> AnalyzeSelection(IList<ISelectionItem> selections, IEnumerable<FileFilter> fileFilters);
        /// <summary>
        /// OneWay: the caller gets no result and no exception back.
        /// </summary>
        [OneWay]
        void CancelSelectionAnalysis();
        IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);
        IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);

        /// <summary>
        /// Change le chemin du stockage local du Saveset
        /// </summary>
        /// <param name="newPath"></param>
        void SetLocalStoragePath(string newPath);

        /// <summary>
        /// Add filters to the filters existing this saveset (default folder filters)
        /// </summary>
        /// <param name="fileFilters"></param>
        void SetBackupFileFilters(IEnumerable<FileFilter> fileFilters);

        /// <summary>
        /// Send a synchronization request to the Store
        /// </summary>        
        void Sync(IMessage messageClient);
        SynchronizationState SynchronizationState { get; }

        void AddReports(IEnumerable<IReportInfo> reports);
        void CancelDownloadReport();
        void DisposeDiskAnalyzer();

        /// <summary>
        /// Hash of the latest snapshot for a task.
        /// </summary>
        string GetLastSnapshotHash(Guid taskId);
    }
}
