/*
 * Presents one save set to the WPF interface: its name, status, totals, report history, schedule
 * text and backup locations, plus commands to back up, restore, change the storage folder and edit
 * the schedule. The constructor binds the view model to a remoting save set looked up by id,
 * falling back to a dummy one. Refresh then rebuilds the selections, totals and report history and
 * creates the planning, restore-location and restore-rules child view models that later calls use.
 * Commands are built on first read and enabled through CanModify, which combines the set's status,
 * the transfer in progress, the licence and the user's permissions. A backup passes a chain of
 * checks and dialogs before the remoting Backup call is made with a schedule task id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GarraLia.Common;
using GarraLia.Common.Service;
using GarraLia.Common.Utils.Collections;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using GarraLia.ViewModel.Common.DashboardView;
using GarraLia.ViewModel.Common.Explorer;
using GarraLia.ViewModel.Common.FeaturePermission;
using GarraLia.ViewModel.Common.PlanningModel;

namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Abstract base shared by concrete save set view models, which reach the selections, volumes
    /// and filter lists through the protected fields. Refresh must run before BackupPlanification,
    /// RestoreLocationModel or LogarroTias are used, because those objects and BackupsInfos are
    /// only created or filled there.
    /// </summary>
    public abstract class SaveSetViewModelBase : ViewModelBase, IHoldedViewModel, IDisposable
    {
        #region Fields
        /// <summary>
        /// Stays null until Refresh creates it; ShowBackupPlanification reads it without a null
        /// check.
        /// </summary>
        private PlanificationViewModel _backupPlanification;
        private RestoreLocationViewModel _restoreLocationModel;
        private RestoreRulesViewModel _restoreRulesModel;
        /// <summary>
        /// Supplies the remoting client, the transfer state, the licence and edition flags, and
        /// navigation such as ShowSaveSet and OpenReport.
        /// </summary>
        protected IViewModelSelector _modelSelector;

        private long _saveSetId;
        private string _saveSetName;
        private DateTime? _lastCompleteBackup;

        private long _totalFiles;
        private long _totalSize;
        private string _lastBackupStatusDescription;
        /// <summary>
        /// Newest backup report whether it failed or not; GetLastReportInfo(false, Backup) sets it
        /// during Refresh.
        /// </summary>
        ReportInfoData _lastBackupInfo;
        private string _backupEmplacement;
        private GarroTiaCommandDelegate _showBackupPlanificationCommand;
        private GarroTiaCommandDelegate _launchBackupCommand;
        private GarroTiaCommandDelegate<bool> _expandCommand;
        private GarroTiaCommandDelegate _showLastBackupReportCommand;
        private GarroTiaCommandDelegate _changeBackupLocationCommand;
        /// <summary>
        /// Full report history, rebuilt on each Refresh; GetLastReportInfo and LogarroTias both
        /// read from it.
        /// </summary>
        ReportInfosDataCollection _BackupsInfos;
        private double _sizePercentage;
        // RangeObservableCollection to be easy to use in XamlUI, and for performance problems
        protected RangeObservableCollection<ISelectionItem> _selectionsIO;
        protected VolumesViewModelBase _volumesVM;
        private ObservableCollection<FilterViewModel> _displayFileFilters;
        protected ObservableCollection<FilterViewModel> _fileFiltersIO;
        protected ObservableCollection<FilterViewModel> _fileFiltersDB;
        /// <summary>
        /// Assigned once in the constructor; Refresh and LaunchBackup fetch a fresh instance by id
        /// for their own reads but never replace this one.
        /// </summary>
        protected IRemotingSaveSet _remotingSaveSet;
        private SaveSetStatus _status;
        private int _backupOrder;
        private bool _scheduleBackupTimeOutOfRange;

        private ObservableCollection<SnapshotElement> _snapshotsInfos;
        private SnapshotElement _selectedSnapshot;
        private GarroTiaCommandDelegate _showSaveSetCommand;
        private BackupSelectionType _backupSelectionType;
        /// <summary>
        /// Backup reports for restore selection, filled by LogarroTias with the newest first.
        /// </summary>
        private IEnumerable<ReportInfoData> _backups;
        private ReportInfoData _selectedBackup;
        /// <summary>
        /// Starts at midnight of the day the view model is created.
        /// </summary>
        private DateTime _specificVersionSelectedDate = DateTime.Today;

        #endregion

        #region Constructor
        /// <summary>
        /// The id is stored before the remoting lookup so that SaveSetId is already valid when the
        /// save set is resolved below.
        /// </summary>
        protected SaveSetViewModelBase(long saveSetId, string saveSetName, IViewModelSelector modelSelector)
        {
            SaveSetId = saveSetId;
            SaveSetName = saveSetName;
            _modelSelector = modelSelector;
            //Don't instantiate RemotingSaveSet in Property to avoid any delay in WPF display
            _remotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(saveSetId)
                ?? _modelSelector.RemotingClientInstance.CreateDummyRemotingSaveSet();
            // The status is copied only here; nothing else in this class reads it back from the
            // remoting save set, so later changes must come through the Status setter.
            Status = _remotingSaveSet.Status;
            // Also runs against the dummy save set when the id is unknown, so BackupOrder comes
            // from whatever the dummy reports.
            var setInfo = _remotingSaveSet.GetSaveSetInfo();
            BackupOrder = setInfo.BackupOrder;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Created by Refresh and null before the first Refresh.
        /// </summary>
        public PlanificationViewModel BackupPlanification
        {
            get { return _backupPlanification; }
            set { _backupPlanification = value; }
        }

        public RestoreLocationViewModel RestoreLocationModel
        {
            get { return _restoreLocationModel; }
            set { _restoreLocationModel = value; }
        }

        public RestoreRulesViewModel RestoreRulesModel
        {
            get { return _restoreRulesModel; }
            set { _restoreRulesModel = value; }
        }

        /// <summary>
        /// Built from the remoting save set on the first get and reused afterwards; only a setter
        /// call replaces it.
        /// </summary>
        public ObservableCollection<FilterViewModel> DisplayFileFilters
        {
            get
            {
                // initialize the filter viewmodels (if not done yet)
                if (_displayFileFilters == null)
                {
                    _displayFileFilters = new ObservableCollection<FilterViewModel>();

                    foreach (FileFilter filter in _remotingSaveSet.GetFileFiltersForSelection())
                    {
                        // Only filters without an item path are listed; filters attached to a
                        // specific item are skipped here.
                        if (string.IsNullOrEmpty(filter.ItemPath))
                        {
                            _displayFileFilters.Add(
                                new FilterViewModel(filter, _modelSelector.RemotingClientInstance, null, null)
                                );
                        }
                    }
                    // NoFilters reads the backing field directly, so it has to be raised again
                    // once the lazy list exists.
                    OnPropertyChanged("NoFilters");
                }

                return _displayFileFilters;
            }
            set
            {
                _displayFileFilters = value;

                OnPropertyChanged("DisplayFileFilters");
                OnPropertyChanged("NoFilters");
            }
        }

        /// <summary>
        /// Reads the field rather than DisplayFileFilters, so it never triggers the lazy build and
        /// stays true until that list has been read or assigned with items.
        /// </summary>
        public bool NoFilters
        {
            get
            {
                return _displayFileFilters.IsNullOrEmpty();
            }
        }

        /// <summary>
        /// Recomputed with a remote call on every read; the field only keeps the last result. A
        /// single selection "C:\Data\Docs\" is shown as "Docs (C:\)".
        /// </summary>
        public string BackupEmplacement
        {
            get
            {
                if (_remotingSaveSet != null)
                {
                    var selections = _remotingSaveSet.GetSelectionsWithFilters();
                    _backupEmplacement = FormatEmplacements(selections);
                }
                return _backupEmplacement;
            }
        }

        public long SaveSetId
        {
            get { return _saveSetId; }
            set
            {
                _saveSetId = value;
                OnPropertyChanged("SaveSetId");
            }
        }

        public string SaveSetName
        {
            get { return _saveSetName; }
            set
            {
                _saveSetName = value;
                OnPropertyChanged("SaveSetName");
            }
        }

        /// <summary>
        /// The Pro edition shows the real name; other editions always show one fixed localized
        /// name.
        /// </summary>
        public string ExternalSaveSetName
        {
            get
            {
                if (_modelSelector.IsProVersion)
                {
                    return _saveSetName;
                }

                return Strings.saveSet_name;
            }
        }

        public SaveSetStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public bool IsBackupOffline
        {
            get
            {
                return RemotingSaveSet.IsBackupOffline;
            }
        }

        /// <summary>
        /// A set that is not disconnectable reports Idle without asking the remoting client, which
        /// keeps the AddSaveSet check in CanModify from making a remote call for it.
        /// </summary>
        public SynchronizationState SynchronizationState
        {
            get
            {
                if (!IsDisconnectable)
                {
                    return SynchronizationState.Idle;
                }
                return _modelSelector.RemotingClientInstance.GetSynchronizationState(SaveSetId);
            }
        }

        public bool IsDisconnectable
        {
            get
            {
                return _remotingSaveSet.IsDisconnectable;
            }
        }

        public DateTime? LastCompleteBackup
        {
            get { return _lastCompleteBackup; }
            set { SetProperty(ref _lastCompleteBackup, value, () => LastCompleteBackup); }
        }

        /// <summary>
        /// Reading this also updates ScheduleBackupTimeOutOfRange through GetSchedulerConfig, so a
        /// binding to NextBackup keeps that flag current.
        /// </summary>
        public string NextBackup
        {
            get
            {
                return GetSchedulerConfig();
            }
        }

        public long TotalFiles
        {
            get { return _totalFiles; }
            set
            {
                _totalFiles = value;
                OnPropertyChanged("TotalFiles");
            }
        }

        public long TotalSize
        {
            get { return _totalSize; }
            set
            {
                _totalSize = value;
                OnPropertyChanged("TotalSize");
            }
        }

        public string LastBackupStatusDescription
        {
            get { return _lastBackupStatusDescription; }
            set
            {
                _lastBackupStatusDescription = value;
                OnPropertyChanged("LastBackupStatusDescription");
            }
        }

        public ReportInfoData LastBackupInfo
        {
            get
            {
                return _lastBackupInfo;
            }
            set
            {
                // Set and try to notify PreviousCommand's state changed 
                if (SetProperty(ref _lastBackupInfo, value, () => LastBackupInfo))
                {
                    // Queued on the application dispatcher so WPF re-queries CanExecute for every
                    // command on the UI thread, whichever thread assigned the report.
                    Application.Current.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
                }
            }
        }

        public ReportInfosDataCollection BackupsInfos
        {
            get { return _BackupsInfos; }
            set
            {
                _BackupsInfos = value;
                OnPropertyChanged("BackupsInfos");
            }
        }

        public ObservableCollection<SnapshotElement> SnapshotsInfos
        {
            get { return _snapshotsInfos; }
            // LastSnapshot and HasSnapshots are derived from this collection, so they are raised
            // with it.
            set { SetProperty(ref _snapshotsInfos, value, () => SnapshotsInfos, "LastSnapshot", "HasSnapshots"); }
        }

        public SnapshotElement SelectedSnapshot
        {
            get { return _selectedSnapshot; }
            set
            {
                // Notifies only when the reference actually changes.
                if (_selectedSnapshot != value)
                {
                    _selectedSnapshot = value;
                    OnPropertyChanged("SelectedSnapshot");
                }
            }
        }

        public double SizePercentage
        {
            get { return _sizePercentage; }
            set
            {
                _sizePercentage = value;
                OnPropertyChanged("SizePercentage");
            }
        }

        public IRemotingSaveSet RemotingSaveSet
        {
            get
            {
                return _remotingSaveSet;
            }
        }

        /// <summary>
        /// Falls back to Other when no remoting save set is present.
        /// </summary>
        public SaveSetStorageType StorageType
        {
            get
            {
                if (_remotingSaveSet == null)
                {
                    return SaveSetStorageType.Other;
                }
                return _remotingSaveSet.StorageType;
            }
        }

        /// <summary>
        /// Falls back to Backup when no remoting save set is present.
        /// </summary>
        public SaveSetType SaveSetType
        {
            get
            {
                if (_remotingSaveSet == null)
                {
                    return SaveSetType.Backup;
                }
                return _remotingSaveSet.SaveSetType;
            }
        }

        public int BackupOrder
        {
            get { return _backupOrder; }
            set
            {
                _backupOrder = value;
                OnPropertyChanged("BackupOrder");
            }
        }

        public bool ScheduleBackupTimeOutOfRange
        {
            get { return _scheduleBackupTimeOutOfRange; }
            set
            {
                _scheduleBackupTimeOutOfRange = value;
                OnPropertyChanged("ScheduleBackupTimeOutOfRange");
            }
        }

        /// <summary>
        /// Local sets show their folder path; every other storage type shows the localized "online"
        /// text. ChangeBackupLocation reads this before and after the change to log both values.
        /// </summary>
        public string StorageLocation
        {
            get
            {
                if (StorageType == SaveSetStorageType.Local)
                {
                    return (_remotingSaveSet == null)
                        ? String.Empty
                        : _remotingSaveSet.LocalStoragePath;
                }
                return Strings.online;
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Built on first read; CanModify(AddSaveSet) also requires the synchronization state to be
        /// Idle, so a disconnectable set that is synchronizing keeps this command disabled.
        /// </summary>
        public ICommand ShowBackupPlanificationCommand
        {
            get
            {
                if (_showBackupPlanificationCommand == null)
                {
                    _showBackupPlanificationCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowSelection.ToString());
                    _showBackupPlanificationCommand.CanExecuteTargets += () => CanModify(UserActionType.AddSaveSet, false);
                    _showBackupPlanificationCommand.ExecuteTargets += () => ShowBackupPlanification();
                }
                return _showBackupPlanificationCommand;
            }
        }

        /// <summary>
        /// Enabled under the same status and transfer rules as the other commands, with the
        /// FullAccess or Perso permission.
        /// </summary>
        public ICommand ShowSaveSetCommand
        {
            get
            {
                if (_showSaveSetCommand == null)
                {
                    _showSaveSetCommand = new GarroTiaCommandDelegate();
                    _showSaveSetCommand.CanExecuteTargets += () => CanModify(UserActionType.FilterSub, false);
                    _showSaveSetCommand.ExecuteTargets += ShowSaveSet;
                }
                return _showSaveSetCommand;
            }

        }


        /// <summary>
        /// Built on first read with CheckConnection on; enabling needs the ModifyDestination
        /// permission.
        /// </summary>
        public ICommand ChangeBackupLocationCommand
        {
            get
            {
                if (_changeBackupLocationCommand == null)
                {
                    _changeBackupLocationCommand = new GarroTiaCommandDelegate(HistoryCommand.ChangeBackupLocation.ToString());
                    _changeBackupLocationCommand.CheckConnection = true;
                    _changeBackupLocationCommand.CanExecuteTargets += () => CanModify(UserActionType.ModifyDestination, false);
                    _changeBackupLocationCommand.ExecuteTargets += ChangeBackupLocation;
                }
                return _changeBackupLocationCommand;
            }
        }
        #region Methods

        /// <summary>
        /// Hands this view model to the selector, which decides how the save set is displayed.
        /// </summary>
        private void ShowSaveSet()
        {
            _modelSelector.ShowSaveSet(this);
        }

        /// <summary>
        ///     Change storage location and backup to the new location
        /// </summary>
        /// <exception cref="UnauthorizedAccessException">Backup location not accessible.</exception>
        public void ChangeBackupLocation()
        {
            try
            {
                // The dialog fills path by reference; a cancelled dialog or an empty path leaves
                // the storage location untouched.
                var folderDialog = GetService<IFolderDialogService>();
                string path = "";

                bool? isFolderDialogOpened = folderDialog.Show(ref path, String.Empty, GarraLia.Localization.Strings.wizard_header_storagetype, Environment.SpecialFolder.MyComputer, true, true, null);
                if (isFolderDialogOpened == true
                    && !String.IsNullOrEmpty(path))
                {
                    // Writability is checked through the remoting client before the path is
                    // stored, so an unwritable folder only produces a warning.
                    if (!_modelSelector.RemotingClientInstance.IsFolderWritable(path))
                    {
                        GetService<IDialogService>().ShowMessage(Strings.local_folder_not_writable, Strings.create_saveset_already_exist_title, MessageBoxButton.OK, MessageType.Warning);
                    }
                    else
                    {
                        // Change the backup location in savesetElement and backup all	   					
                        string oldPath = StorageLocation;
                        // The old location was read before this call so that the user action below
                        // can record both paths.
                        _remotingSaveSet.SetLocalStoragePath(path);
                        OnPropertyChanged("StorageLocation");
                        // The backup offer is skipped while a transfer runs. The backup is
                        // launched with showConfirmation false because this dialog already asked
                        // the user.
                        if (!_modelSelector.TransferInProgress &&
                            GetService<IDialogService>().ShowMessage(Strings.dashboard_BackupQuestion, Strings.backup_title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            // LaunchBackup is async void, so it may still be awaiting its drive
                            // check when the user action below is recorded.
                            LaunchBackup(false, false);
                        }
                        // Add user action for savesetLoction modification
                        UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ModifyDestination, new
                        {
                            OldPath = oldPath,
                            NewPath = StorageLocation
                        });
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Folder access errors get the "not writable" message; any other exception is
                // shown as an error dialog.
                GetService<IDialogService>().ShowMessage(Strings.local_folder_not_writable);
            }
            catch (Exception ex)
            {
                GetService<IDialogService>().ShowError(ex);
            }
        }

        #endregion

        public ICommand LaunchBackupCommand
        {
            get
            {
                if (_launchBackupCommand == null)

                {
                    // IgnoreCheckConnetion is passed to the command together with CheckConnection
                    // set to true.
                    _launchBackupCommand = new GarroTiaCommandDelegate(HistoryCommand.ChangeBackupLocation.ToString(), IgnoreCheckConnetion);
                    _launchBackupCommand.CheckConnection = true;
                    _launchBackupCommand.CanExecuteTargets += () => CanModify(UserActionType.ForceSaveSetBackup);
                    // Wired to the parameterless LaunchBackup, which asks for confirmation and
                    // logs the transfer start.
                    _launchBackupCommand.ExecuteTargets += LaunchBackup;

                }
                return _launchBackupCommand;
            }
        }


        /// <summary>
        /// True only for a disconnectable remoting save set; false when there is none.
        /// </summary>
        public bool IgnoreCheckConnetion()
        {
            return (_remotingSaveSet != null && _remotingSaveSet.IsDisconnectable);
        }

        public ICommand ExpandCommand
        {
            get
            {
                if (_expandCommand == null)
                {
                    // Runs ExpandSaveSet with the command's bool parameter.
                    _expandCommand = new GarroTiaCommandDelegate<bool>();
                    _expandCommand.ExecuteTargets += ExpandSaveSet;
                }
                return _expandCommand;
            }
        }

        public ICommand ShowLastBackupReportCommand
        {
            get
            {
                if (_showLastBackupReportCommand == null)

                {
                    _showLastBackupReportCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowReport.ToString());
                    _showLastBackupReportCommand.ExecuteTargets += ShowFullBackupReport;
                    // Enabled once Refresh has found a successful backup, while
                    // ShowFullBackupReport opens LastBackupInfo, the newest backup report even
                    // when that one failed.
                    _showLastBackupReportCommand.CanExecuteTargets += () => LastCompleteBackup != null;

                }
                return _showLastBackupReportCommand;
            }
        }

        #endregion

        public bool CanModify(UserActionType actionType, bool isOffline = false)
        {
            try
            {
                // Without a selector the answer is true, so the command stays enabled; any
                // exception below blocks the action instead.
                if (_modelSelector == null)
                {
                    return true;
                }
                // Base rule. Offline checks need only a Disabled status. Otherwise the set must be
                // Enabled, must not be the set currently in transfer (compared by name), and the
                // licence must be valid. For example, an Enabled set with a valid licence whose
                // name equals SaveSetNameInTransfer starts from false.
                var canModify = (isOffline ? Status == SaveSetStatus.Disabled
                    : Status == SaveSetStatus.Enabled && _modelSelector.SaveSetNameInTransfer != SaveSetName
                    && _modelSelector.IsLicenceOk);

                // Each action type adds its permission check to the base rule; action types not
                // listed keep the base rule alone.
                switch (actionType)
                {
                    case UserActionType.AddSaveSet:
                        canModify = canModify && PermissionProvider.Has(PermissionFeature.FullAccess | PermissionFeature.Perso) && SynchronizationState == SynchronizationState.Idle;
                        break;
                    case UserActionType.RestoreRulesRemoved:
                        canModify = canModify && PermissionProvider.Has(PermissionFeature.FullAccess);
                        break;
                    case UserActionType.RemoveSaveSet:
                    case UserActionType.FilterSub:
                    case UserActionType.ModifyDestination:
                    case UserActionType.CreateSaveSet:
                    case UserActionType.UpdateSaveSetFilters:
                        canModify = canModify && PermissionProvider.Has(PermissionFeature.FullAccess | PermissionFeature.Perso);
                        break;
                    case UserActionType.ForceSaveSetBackup:
                        // A forced backup needs the CanBackup permission instead of FullAccess or
                        // Perso.
                        canModify = canModify && PermissionProvider.CanBackup;
                        break;
                    default:
                        break;
                }
                return canModify;
            }
            catch (Exception)
            {
                // Any failure while evaluating status, permission or synchronization disables the
                // action.
                return false;
            }
        }

        /// <summary>
        /// Replaces the snapshot list and selects its first entry, or null when the list is empty;
        /// letterDrive is passed through to the factory.
        /// </summary>
        public void RefreshSnapshotList(string letterDrive = null)
        {
            SnapshotsInfos = ReportsInfosDataFactory.GetSnapshotsInfosDataCollection(_modelSelector, _remotingSaveSet, letterDrive);
            SelectedSnapshot = SnapshotsInfos.FirstOrDefault();
        }

        private void ShowBackup(Guid taskGuid)
        {
            // Checked again here because dialogs and an await separate this point from the first
            // check in LaunchBackup.
            if (CheckPendingTransfer())
            {
                return;
            }
            // Selection counters are cancelled before the transfer is started.
            _remotingSaveSet.CancelSelectionCounters();
            _remotingSaveSet.Backup(taskGuid);
        }

        private void ShowRestore(string restorePath, RestoreOptions restoreOption)
        {
            // Wrapped in an action so the overload below applies its pending-transfer guard before
            // the restore runs.
            var action = new Action(() => _remotingSaveSet.Restore(restorePath, restoreOption));
            ShowRestore(action);
        }

        private void ShowRestore(Action action)
        {
            if (CheckPendingTransfer())
            {
                return;
            }
            _remotingSaveSet.CancelSelectionCounters();
            action();
        }

        private void ExpandSaveSet(bool isExpanded)
        {
        }

        /// <summary>
        ///     Check Pending transfer.
        /// </summary>
        /// <returns>true if there is an active or pending transfer.</returns>
        public bool CheckPendingTransfer()
        {
            if (_modelSelector.CheckActiveOrPendingTransfer())
            {
                GetService<IDialogService>().ShowMessage(GarraLia.Localization.Strings.unavailable_during_transfer);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the report by the UUID of the newest backup report, if there is one.
        /// </summary>
        private void ShowFullBackupReport()
        {
            if (LastBackupInfo != null)
            {
                _modelSelector.OpenReport(LastBackupInfo.ReportInfo.UUID);
            }
        }

        /// <summary>
        /// Converts the next scheduled UTC fire time to local time and formats it with the "g"
        /// pattern (short date and short time) in the UI culture. It flags the time as out of range
        /// when standby is enabled and that time of day falls inside the standby window. With no
        /// next fire time it returns the "manual" text and clears the flag.
        /// </summary>
        public string GetSchedulerConfig()
        {
            string result;
            var preferences = _modelSelector.RemotingClientInstance.ServerApplicationPref;
            var nextTime = _remotingSaveSet.GetNextBackupFireUTCTime();
            if (nextTime != null)
            {
                var clientTime = ((DateTime)nextTime).ToLocalTime();
                result = clientTime.ToString("g", Thread.CurrentThread.CurrentUICulture);
                ScheduleBackupTimeOutOfRange = clientTime.TimeOfDay.IsInRange(preferences.StandByStartTime, preferences.StandByFinishTime)
                    && preferences.IsStandByTime;
            }
            else
            {
                result = Strings.saveset_scheduleManual;
                ScheduleBackupTimeOutOfRange = false;
            }
            return result;
        }

        public void RefreshSchedulerConfig()
        {
            // Raising NextBackup makes bindings call GetSchedulerConfig again, which refreshes the
            // standby flag as well.
            OnPropertyChanged("NextBackup");
        }

        /// <summary>
        /// Builds "name (root)" entries joined by "; ". Excluded items, items whose state is None
        /// and snapshot files or folders are skipped. "C:\Data\Docs\" and "D:\Music" give "Docs
        /// (C:\); Music (D:\)".
        /// </summary>
        private string FormatEmplacements(IEnumerable<ISelectionItem> selections)
        {
            if (selections == null)
            {
                return Strings.txt_none;
            }
            StringBuilder emplacement = new StringBuilder();
            foreach (var selection in selections.Where(selection => !selection.Excluded && selection.State != SelectionItemState.None
                && selection.Type != FileAttributeType.SnapshotFolder && selection.Type != FileAttributeType.SnapshotFile))
            {
                // A path that cannot be parsed as a Uri throws, and the empty catch drops that
                // item from the text.
                try
                {
                    Uri uri = new Uri(selection.ItemPath);
                    // The trailing separator is trimmed first; otherwise GetFileName of
                    // "C:\Data\Docs\" would return an empty name.
                    string directoryOrFileName = Path.GetFileName(selection.ItemPath.TrimEnd(Path.DirectorySeparatorChar));
                    // UNC paths use the host as the root, so "\\srv\share\Docs" becomes "Docs
                    // (\\srv)".
                    string rootParent = uri.IsUnc ? @"\\" + uri.Host : Path.GetPathRoot(selection.ItemPath);
                    emplacement.Append(directoryOrFileName + " (" + rootParent + "); ");
                }
                catch
                {
                }
            }
            string formatedString = emplacement.ToString();
            // Removes the separator left after the last entry.
            if (formatedString.EndsWith("; "))
            {
                formatedString = formatedString.Remove(formatedString.Length - 2, 2);
            }
            // No displayable selection gives the localized "none" text rather than an empty
            // string.
            return (string.IsNullOrEmpty(formatedString)) ? Strings.txt_none : formatedString;
        }

        /// <summary>
        /// Returns false without showing the dialog when the snapshot limit test fails. After OK,
        /// the configuration is saved only if SynchronizeConfiguration succeeds; otherwise it
        /// returns false.
        /// </summary>
        public bool? ShowBackupPlanification()
        {
            BackupPlanification.DialogTitle = GarraLia.Localization.Strings.schedule_options;
            BackupPlanification.ReloadParams();
            // Try to test the max snapshot number correct configuration
            if (!BackupPlanification.TestMaxSnapshots())
            {
                return false;
            }
            bool? dialogResult = GetService<IDialogService>().Show(BackupPlanification);
            if (dialogResult == true)
            {
                if (!_modelSelector.SynchronizeConfiguration())
                {
                    return false;
                }
                _modelSelector.RemotingClientInstance.SaveConfiguration();
            }
            // Raised after the dialog closes, including on cancel, so the next backup text is
            // re-read.
            OnPropertyChanged("NextBackup");
            return dialogResult;
        }

        /// <summary>
        /// Lanch the backup.
        /// </summary>
        public void LaunchBackup()
        {
            // The async overload returns control at its first await or early return, so the
            // transfer start below is logged whether the backup went ahead, stopped at a check or
            // is still waiting on the drive check.
            LaunchBackup(true, false);
            LogStartTransfer(OperationType.Backup);
        }

        /// <summary>
        ///  Lanch the backup.
        /// </summary>
        /// <param name="showConfirmation">if set to <c>true</c> [show confirmation].</param>
        public async void LaunchBackup(bool showConfirmation, bool isNewSaveSet)
        {
            // Can't transfer if there is a schedule backup in progress
            if (CheckPendingTransfer())
            {
                return;
            }
            //Test connexion to the remote backup offline server
            if (_remotingSaveSet.IsBackupOffline && !_modelSelector.RemotingClientInstance.IsBackupOfflineDriveConnected)
            {
                GetService<IDialogService>().ShowMessage(Strings.backup_offline_disk_not_found);
                return;
            }
            //Test connexion to the local drive
            if (_remotingSaveSet.StorageType == SaveSetStorageType.Local && !_remotingSaveSet.IsDisconnectable)
            {
                // The drive test runs on a thread-pool task so the UI stays responsive; the await
                // resumes on the UI context before the dialogs below are shown.
                var localDriveConnected = await Task.Factory.StartNew(() => _remotingSaveSet.IsLocalDriveConnected(_remotingSaveSet.LocalStoragePath));

                if (!localDriveConnected)
                {
                    GetService<IDialogService>().ShowMessage(Strings.backup_local_disk_not_found);
                    return;
                }
            }
            // The confirmation appears for an existing set when the caller asks for it, as the
            // launch command does; the backup location change passes false, since the user has just answered.
            if (!isNewSaveSet && showConfirmation && !ConfirmBackup())
            {
                return;
            }

            Guid? taskGuid;
            // The save set is looked up again by id to read its current preferences and schedule
            // tasks.
            var backupSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(SaveSetId);
            var snapshotDeletionDelay = backupSaveSet.SaveSetPreferences.SnapshotDeletionDelay;
            var scheduledTasksCount = backupSaveSet.GetScheduleTasks().Count;
            // The user picks a schedule when more than one task exists with no deletion delay, or
            // when any task exists with a delay. Delay 0 with 2 tasks prompts, delay 0 with 1 task
            // uses that task, delay 3 with 1 task prompts, and no tasks uses the manual id.
            if (snapshotDeletionDelay == 0 && scheduledTasksCount > 1 || snapshotDeletionDelay > 0 && scheduledTasksCount > 0)
            {
                //Ask User over what schedule the backup should be done.
                SelectionPlanificationViewModel selectionPlanificationModel = new SelectionPlanificationViewModel(_modelSelector, this);
                selectionPlanificationModel.DialogTitle = GarraLia.Localization.Strings.schedule_select;
                var dialogResult = GetService<IDialogService>().Show(selectionPlanificationModel);
                if (dialogResult != true)
                {
                    return;
                }
                // An entry without a schedule task maps to the manual task id.
                taskGuid = selectionPlanificationModel.SelectedTask.ScheduleTask == null ? SharedConstants.ManualTaskId : selectionPlanificationModel.SelectedTask.ScheduleTask.Id;
            }
            else
            {
                taskGuid = backupSaveSet.GetScheduleTasks().FirstOrDefault()?.Id ?? SharedConstants.ManualTaskId;
            }
            // The standby prompt comes last, after the schedule choice.
            if (!ConfirmStandbyPeriod())
            {
                return;
            }
            ShowBackup(taskGuid.Value);
        }

        /// <summary>
        /// Restores with the confirmation dialog shown.
        /// </summary>
        public bool LaunchRestore(string restorePath, RestoreOptions restoreOption)
        {
            return LaunchRestore(true, restorePath, restoreOption);
        }

        /// <summary>
        /// Returns false when a transfer is pending or the user declines the confirmation;
        /// otherwise the restore is handed to ShowRestore and true is returned.
        /// </summary>
        public bool LaunchRestore(bool showConfirmation, string restorePath, RestoreOptions restoreOption)
        {
            // Can't transfer if there is a schedule backup in progress
            if (CheckPendingTransfer())
            {
                return false;
            }
            if (showConfirmation && !ConfirmRestore())
            {
                return false;
            }
            ShowRestore(restorePath, restoreOption);
            return true;
        }

        /// <summary>
        /// Filters the history by operation type and takes the newest entry by report begin time.
        /// With lastSucceded true, failed entries are skipped: for a failed 10:00 backup and a
        /// successful 09:00 backup, false gives 10:00 and true gives 09:00. A null or empty history
        /// gives null.
        /// </summary>
        public ReportInfoData GetLastReportInfo(bool lastSucceded, ReportOperationType infoType)
        {
            if (BackupsInfos != null && BackupsInfos.Count != 0)
            {
                return BackupsInfos
                    .Where(info => info.InfoType == infoType)
                    .OrderByDescending(info => info.ReportInfo.BeginTime)
                    .FirstOrDefault(info => !lastSucceded || !info.Error);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Refresh Model
        /// </summary>
        public override void Refresh()
        {
            // Without a remoting save set for this id, nothing here is refreshed.
            var remotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(SaveSetId);
            if (remotingSaveSet == null)
            {
                return;
            }
            if (_selectionsIO == null)
            {
                _selectionsIO = new RangeObservableCollection<ISelectionItem>();
            }
            // Cleared and refilled in one AddRange; a null selection list becomes empty.
            _selectionsIO.Clear();
            _selectionsIO.AddRange(remotingSaveSet.GetSelectionsWithFilters().EmptyIfNull());

            TotalFiles = remotingSaveSet.SaveSetElement.FileCount;
            TotalSize = remotingSaveSet.SaveSetElement.TotalSize;
            // BackupsInfos has to be assigned before the GetLastReportInfo calls below, which read
            // it.
            BackupsInfos = ReportsInfosDataFactory.GetInfosDataCollection(_modelSelector, SaveSetName, remotingSaveSet);
            LastBackupInfo = GetLastReportInfo(false, ReportOperationType.Backup);

            var lastSucceetBackup = GetLastReportInfo(true, ReportOperationType.Backup);
            // Uses the newest successful backup, which is what enables the report command.
            LastCompleteBackup = lastSucceetBackup == null ? (DateTime?)null : lastSucceetBackup.BeginTime;

            if (LastBackupInfo != null)
            {
                LastBackupStatusDescription = LastBackupInfo.StatusShort;

            }
            else
            {
                // Without any backup report, the status text shows the localized "not done"
                // message.
                LastBackupInfo = null;
                LastBackupStatusDescription = Strings.backup_NotDone;
            }

            // The child view models are created once and kept across refreshes.
            if (BackupPlanification == null)
            {
                BackupPlanification = new PlanificationViewModel(_modelSelector, this);
                BackupPlanification.IsBackupOffline = StorageType == SaveSetStorageType.Local;
            }
            if (_restoreLocationModel == null)
            {
                _restoreLocationModel = new RestoreLocationViewModel(_modelSelector, this);
            }
            if (_restoreRulesModel == null)
            {
                _restoreRulesModel = new RestoreRulesViewModel();
            }
            // Planning parameters are reloaded on every refresh, not only when the planning view
            // model is first created.
            BackupPlanification.ReloadParams();

            // An empty property name tells WPF that every property changed, so all bindings
            // re-read, including the ones that make remote calls.
            OnPropertyChanged("");
        }

        private bool ConfirmRestore()
        {
            // The dialog is skipped when the user has chosen not to see it again.
            if (_modelSelector.RemotingClientInstance.ServerApplicationPref.DontDisplayRestoreMessage == false)
            {
                BackupMessageBoxViewModel backupMessageBoxViewModel = new BackupMessageBoxViewModel(_modelSelector)
                {
                    DialogTitle = Strings.restore,
                    Message = GarraLia.Localization.Strings.dashboard_RestoreQuestion,
                    MessageType = MessageType.Question,
                    PreferenceGetter = p => p.DontDisplayRestoreMessage,
                    PreferenceSetter = (p, value) => _modelSelector.RemotingClientInstance.SetPreferencesDontDisplayRestoreMessage(value),
                    OperationType = OperationType.Restore
                };
                bool? dialogResult = GetService<IDialogService>().Show(backupMessageBoxViewModel);
                // Only an explicit false cancels; any other result saves the dialog's "don't
                // display" choice through PreferenceSetter and continues.
                if (dialogResult == false)
                {
                    return false;
                }
                backupMessageBoxViewModel.Save();
            }
            return true;
        }

        private bool ConfirmBackup()
        {
            // Same flow as ConfirmRestore, using the backup message and its preference.
            if (_modelSelector.RemotingClientInstance.ServerApplicationPref.DontDisplayBackupMessage == false)
            {
                BackupMessageBoxViewModel backupMessageBoxViewModel = new BackupMessageBoxViewModel(_modelSelector)
                {
                    DialogTitle = GarraLia.Localization.Strings.backup_title,
                    Message = GarraLia.Localization.Strings.dashboard_BackupQuestion,
                    MessageType = MessageType.Question,
                    PreferenceGetter = p => p.DontDisplayBackupMessage,
                    PreferenceSetter = (p, value) => _modelSelector.RemotingClientInstance.SetPreferencesDontDisplayBackupMessage(value),
                    OperationType = OperationType.Backup
                };
                bool? dialogResult = GetService<IDialogService>().Show(backupMessageBoxViewModel);
                if (dialogResult == false)
                {
                    return false;
                }
                backupMessageBoxViewModel.Save();
            }
            return true;
        }

        /// <summary>
        /// Asks for confirmation only when standby is enabled and the current local time of day
        /// lies inside the standby window; outside it, or with standby off, the backup proceeds.
        /// </summary>
        private bool ConfirmStandbyPeriod()
        {
            var prefs = _modelSelector.RemotingClientInstance.ServerApplicationPref;
            if (prefs.IsStandByTime)
            {
                if (DateTime.Now.TimeOfDay.IsInRange(prefs.StandByStartTime, prefs.StandByFinishTime))
                {
                    return GetService<IDialogService>().ShowMessage(string.Format(GarraLia.Localization.Strings.manual_backup_during_standby_period, prefs.StandByStartTime.ToTimeOfDayString(), prefs.StandByFinishTime.ToTimeOfDayString()),
                        GarraLia.Localization.Strings.confirmation, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.Yes;
                }
            }
            return true;
        }

        #region IHoldedViewModel

        public HolderWindowViewModel HolderWindow { get; set; }
        #endregion

        public override string ToString()
        {
            return this.SaveSetName;
        }



        public void Dispose()
        {
        }

        /// <summary>
        /// The value is stored before the switch. LastBackup selects the newest backup and
        /// snapshot. OlderBackup takes the current item of the default collection view over
        /// _backups, which follows the item selected in a bound list. SpecificVersion clears the
        /// selection. An unknown value throws before any notification.
        /// </summary>
        public BackupSelectionType BackupSelectionType
        {
            get { return _backupSelectionType; }
            set
            {
                _backupSelectionType = value;
                switch (_backupSelectionType)
                {
                    case BackupSelectionType.LastBackup:
                        SelectedBackup = LastBackup;
                        SelectedSnapshot = LastSnapshot;
                        break;
                    case BackupSelectionType.OlderBackup:
                        SelectedBackup = CollectionViewSource.GetDefaultView(_backups).CurrentItem as ReportInfoData;
                        break;
                    case BackupSelectionType.SpecificVersion:
                        SelectedBackup = null;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                OnPropertyChanged("BackupSelectionType");
            }
        }

        /// <summary>
        /// Also raises SelectedBackupDescription, which formats this date in SpecificVersion mode.
        /// </summary>
        public DateTime SpecificVersionSelectedDate
        {
            get { return _specificVersionSelectedDate; }
            set
            {
                _specificVersionSelectedDate = value;
                OnPropertyChanged("SpecificVersionSelectedDate");
                OnPropertyChanged("SelectedBackupDescription");
            }
        }

        public IEnumerable<ReportInfoData> Backups
        {
            get
            {
                return _backups;
            }
            set
            {
                // The dependent properties are raised only when the list changed and is not null.
                if (SetProperty(ref _backups, value, () => Backups))
                {
                    if (value != null)
                    {
                        OnPropertyChanged("Backups");
                        OnPropertyChanged("HasSnapshots");
                        OnPropertyChanged("LastBackup");
                        OnPropertyChanged("SelectedBackup");
                        OnPropertyChanged("SelectedBackupDescription");
                    }
                }

            }
        }

        public bool HasSnapshots
        {
            // Reads the snapshot collection, although the Backups setter also raises this
            // property.
            get { return _snapshotsInfos != null && _snapshotsInfos.Any(); }
        }

        public ReportInfoData LastBackup
        {
            get
            {
                // This relies on _backups being sorted newest first, as LogarroTias does.
                return _backups?.FirstOrDefault();
            }
        }

        /// <summary>
        /// First snapshot in the order the factory returned them.
        /// </summary>
        public SnapshotElement LastSnapshot
        {
            get { return _snapshotsInfos?.FirstOrDefault(); }
        }

        public ReportInfoData SelectedBackup
        {
            get { return _selectedBackup; }
            set
            {
                _selectedBackup = value;
                OnPropertyChanged("SelectedBackup");
                OnPropertyChanged("SelectedBackupDescription");
            }
        }

        /// <summary>
        /// In LastBackup mode it shows the localized label plus " [" and the newest begin time in
        /// the "f" pattern and "]"; with no backup, the null date formats as empty, giving " []".
        /// OlderBackup reads SelectedBackup without a null check.
        /// </summary>
        public string SelectedBackupDescription
        {
            get
            {
                switch (_backupSelectionType)
                {
                    case BackupSelectionType.LastBackup:
                        return GarraLia.Localization.Strings.last_backup + string.Format(" [{0:f}]", LastBackup?.BeginTime);
                    case BackupSelectionType.OlderBackup:
                        return string.Format(Strings.backup_date_description_format, SelectedBackup.BeginTime);
                    case BackupSelectionType.SpecificVersion:
                        return GetSpecificVersionDescription();
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private string GetSpecificVersionDescription()
        {
            return string.Format(Strings.backup_date_specific_version_format, SpecificVersionSelectedDate);
        }

        /// <summary>
        /// refresh backups and snapshots for the actual saveset.
        /// </summary>
        public void LogarroTias()
        {
            // Clearing first guarantees that the next assignment is a change from null, so the
            // setter raises its notifications.
            Backups = null;
            Backups = BackupsInfos
                .Where(b => b.InfoType == ReportOperationType.Backup)
                .OrderByDescending(bi => bi.BeginTime)
                .ToList();
            // Mirror sets restore to a disk location; every other set type uses the default
            // location type.
            RestoreLocationModel.RestoreLocationType = (SaveSetType == SaveSetType.Mirror) ? RestoreLocationType.Disk : RestoreLocationType.Default;
            // The newest backup becomes the selection.
            SelectedBackup = Backups.FirstOrDefault();
        }

        /// <summary>
        /// Records the save set name, the operation, each selection's excluded flag and path, and
        /// each filter's text as one UpdateSaveSetFilters user action.
        /// </summary>
        protected void LogSelection(IEnumerable<ISelectionItem> selections, IEnumerable<FileFilter> filters, OperationType operation)
        {
            //Add user action for saveSetSaved
            var userActionValue = new
            {
                SaveSetName = _remotingSaveSet?.SaveSetName,
                Operation = operation,
                Selections = selections.Select(s => new { s.Excluded, s.ItemPath }).ToArray(),
                Filters = filters.Select(f => new { Filter = f.ToString() }).ToArray()
            };
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.UpdateSaveSetFilters, userActionValue);
        }
        /// <summary>
        /// Records a StartTransfer user action with the set name and the operation.
        /// </summary>
        private void LogStartTransfer(OperationType operation)
        {
            //Add user action for starting save
            var userActionValue = new
            {
                SaveSetName = SaveSetName,
                Operation = operation
            };
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.StartTransfer, userActionValue);

        }

        public bool HasSelection
        {
            get
            {
                // The Pro edition always reports a selection; other editions ask the remoting save
                // set with a remote call.
                if (_modelSelector.IsProVersion)
                {
                    return true;
                }

                return RemotingSaveSet.GetSelectionsWithFilters().Any();
            }
        }

        /// <summary>
        /// Resets the selection manager, reads its items, appends the new ones, writes the list
        /// back and saves it. Refresh then rebuilds the selections and totals shown.
        /// </summary>
        public void AddToSelection(IList<ISelectionItem> createSelectionItem)
        {
            // Get the selections and add the non stored directory to it
            RemotingSaveSet.ResetSelectionManager(true);
            IList<ISelectionItem> selections = RemotingSaveSet.GetSelectionItems();
            selections.AddRange(createSelectionItem);
            RemotingSaveSet.SetSelectionItems(true, selections);
            RemotingSaveSet.SaveSelectionManager();
            Refresh();
        }
    }

}
