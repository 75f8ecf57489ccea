/*
 * Backs one save set in the WPF user interface. It wraps the remoting save set fetched by id and
 * exposes its status, storage location, selections, schedule and backup history as bindable
 * properties, with commands to launch a backup, change the storage folder and open the planning or
 * report views. Refresh pulls fresh data from the remoting client and lazily creates the planning,
 * restore location and restore rules view models, which ShowBackupPlanification and LogarroTias
 * rely on, so it must run first. Every command's CanExecute goes through CanModify, which combines
 * save set status, transfer state, licence and the user access list. Backup and restore launches
 * pass through pending-transfer checks and confirmation dialogs before reaching the remoting save
 * set.
 */
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.RemotingSharedLib.Utils.SelectionCounters;
using GarroTia.Utils.Extensions.Core;
using GarroTia.Utils.Extensions.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GarroTia.Common.Utils.DataStructures;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Threading;
using GarroTia.Common.Utils.Collections;
using GarroTia.ViewModel.Common.DashboardView;
using GarroTia.ViewModel.Common.Explorer;
using GarroTia.ViewModel.Common.PlanningModel;
using QueryableSnapshotInfo = GarroTia.ViewModel.Common.DashboardView.QueryableSnapshotInfo;
 
namespace GarroTia.ViewModel.Common
{
    /// <summary>
    /// Abstract base for save set view models; it implements IHoldedViewModel through the
    /// HolderWindow property.
    /// </summary>
    public abstract class SaveSetViewModelBase : ViewModelBase, IHoldedViewModel, IDisposable
    {
        // models for each tab
        private PlanificationViewModel _backupPlanification;
        /// <summary>
        /// Created in Refresh when null; LogarroTias sets its RestoreLocationType, so Refresh must
        /// have run before it.
        /// </summary>
        private RestoreLocationViewModel _restoreLocationModel;
        private RestoreRulesViewModel _restoreRulesModel;

        /// <summary>
        /// Gives access to the remoting client, the user access list, licence and transfer state,
        /// and navigation; most methods here go through it.
        /// </summary>
        protected IViewModelSelector _modelSelector;

        private long _saveSetId;
        private string _saveSetName;
        private DateTime? _lastCompleteBackup;
        private long _totalFiles;
        private long _totalSize;
        private string _lastBackupStatusDescription;
        private ReportInfoData _lastBackupInfo;
        private string _backupEmplacement;
        private GarroTiaCommandDelegate _showBackupPlanificationCommand;
        private GarroTiaCommandDelegate _launchBackupCommand;
        private GarroTiaCommandDelegate<bool> _expandCommand;
        private GarroTiaCommandDelegate _showLastBackupReportCommand;
        private GarroTiaCommandDelegate _changeBackupLocationCommand;
        private GarroTiaCommandDelegate _showSaveSetCommand;
        private ReportInfosDataCollection _BackupsInfos;

        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        private IList<IReportInfo> _reportInfos;

        private double _sizePercentage;

        /// <summary>
        /// Filled by Refresh from the selections returned by the freshly fetched remoting save set;
        /// it is cleared and refilled, not replaced, so existing bindings keep the same instance.
        /// </summary>
        protected RangeObservableCollection<ISelectionItem> _selectionsIO;
        protected VolumesViewModelBase _volumesVM;
        private ObservableCollection<FilterViewModel> _displayFileFilters;
        protected ObservableCollection<FilterViewModel> _fileFiltersIO;
        protected ObservableCollection<FilterViewModel> _fileFiltersDB;

        /// <summary>
        /// Never null after construction, because the constructor falls back to a dummy save set.
        /// Refresh reads a freshly fetched instance into a local and leaves this field unchanged.
        /// </summary>
        protected IRemotingSaveSet _remotingSaveSet;

        protected SaveSetViewModelBase(long saveSetId, string saveSetName, IViewModelSelector modelSelector)
        {
            // Id and name go through the property setters, so change notifications fire during
            // construction.
            SaveSetId = saveSetId;
            SaveSetName = saveSetName;
            _modelSelector = modelSelector;
            // When the client has no save set for this id, a dummy one is used, so later members
            // can dereference _remotingSaveSet without null checks.
            _remotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(saveSetId) ?? _modelSelector.RemotingClientInstance.CreateDummyRemotingSaveSet();
            Status = _remotingSaveSet.Status;
            // BackupOrder is copied once from the save set info here; Refresh does not reload it.
            var info = _remotingSaveSet.GetSaveSetInfo();
            BackupOrder = info.BackupOrder;
        }

        #region ViewModels

        public PlanificationViewModel BackupPlanification
        {
            get => _backupPlanification;

            set => _backupPlanification = value;
        }

        public RestoreLocationViewModel RestoreLocationModel
        {
            get => _restoreLocationModel;
            set => _restoreLocationModel = value;
        }

        public RestoreRulesViewModel RestoreRulesModel
        {
            get => _restoreRulesModel;
            set => _restoreRulesModel = value;
        }

        #endregion ViewModels

        #region Properties

        public ObservableCollection<FilterViewModel> DisplayFileFilters
        {
            get
            {
                // Built on the first read only, and kept until the setter replaces it.
                if (_displayFileFilters == null)
                {
                    _displayFileFilters = new ObservableCollection<FilterViewModel>();

                    // Only filters with a null or empty ItemPath are kept, so filters attached to
                    // a specific selected item are not shown in this list.
                    foreach (var f in _remotingSaveSet.GetFileFiltersForSelection())
                        if (String.IsNullOrEmpty(f.ItemPath))
                            _displayFileFilters.Add(new FilterViewModel(f, _modelSelector.RemotingClientInstance));
                    // Raised because NoFilters reads the backing field directly and so changes
                    // once the list exists.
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
        /// Reads the field, not the property, so it is true before DisplayFileFilters has first
        /// been read or when no path-less filters were found.
        /// </summary>
        public bool NoFilters => _displayFileFilters.IsNullOrEmpty();

        public string BackupEmplacement
        {
            get
            {
                // Recomputed from the remoting save set on every read; the cached field is
                // returned unchanged only when no save set is present.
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
            set { _saveSetId = value; OnPropertyChanged("SaveSetId"); }
        }

        public string SaveSetName
        {
            get { return _saveSetName; }
            set { _saveSetName = value; OnPropertyChanged("SaveSetName"); }
        }

        /// <summary>
        /// Outside the pro version, every save set is shown under the same localized name instead
        /// of its own.
        /// </summary>
        public string ExternalSaveSetName => SoftwareInfo.IsProVersion ? _saveSetName : Strings.saveSet_name;

        private SaveSetStatus _status;
        public SaveSetStatus Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }

        /// <summary>
        /// Unlike most members here, this goes through the RemotingSaveSet property; it is still
        /// the same field.
        /// </summary>
        public bool IsBackupOffline => RemotingSaveSet.IsBackupOffline;

        /// <summary>
        /// Only a disconnectable save set queries the client for its state; any other is reported
        /// as Synchronized. CanModify relies on this for the planning view permission.
        /// </summary>
        public SynchronizationState SynchronizationState => IsDisconnectable ? _modelSelector.RemotingClientInstance.GetSynchronizationState(SaveSetId) : SynchronizationState.Synchronized;

        public bool IsDisconnectable => _remotingSaveSet.IsDisconnectable;

        #region HomeView

        public DateTime? LastCompleteBackup
        {
            get { return _lastCompleteBackup; }
            // SetProperty is used here, so no notification is raised when the same value is
            // assigned again.
            set { SetProperty(ref _lastCompleteBackup, value, new[] { "LastCompleteBackup" }); }
        }

        /// <summary>
        /// Evaluated on each read by GetSchedulerConfig, which also updates
        /// ScheduleBackupTimeOutOfRange as a side effect; RefreshSchedulerConfig raises this name
        /// to force a new read.
        /// </summary>
        public string NextBackup => GetSchedulerConfig();

        public long TotalFiles
        {
            get { return _totalFiles; }
            set { _totalFiles = value; OnPropertyChanged("TotalFiles"); }
        }

        public long TotalSize
        {
            get { return _totalSize; }
            set { _totalSize = value; OnPropertyChanged("TotalSize"); }
        }

        public string LastBackupStatusDescription
        {
            get { return _lastBackupStatusDescription; }
            set { _lastBackupStatusDescription = value; OnPropertyChanged("LastBackupStatusDescription"); }
        }

        public ReportInfoData LastBackupInfo
        {
            get { return _lastBackupInfo; }
            set
            {
                // On a real change, command CanExecute states are asked to re-evaluate.
                // BeginInvoke queues that on the application dispatcher, so the setter may be
                // called from any thread and does not wait for the requery.
                if (SetProperty(ref _lastBackupInfo, value, new[] { "LastBackupInfo" }))
                    Application.Current.Dispatcher.BeginInvoke((Action)CommandManager.InvalidateRequerySuggested);
            }
        }

        public ReportInfosDataCollection BackupsInfos
        {
            get { return _BackupsInfos; }
            set { _BackupsInfos = value; OnPropertyChanged("BackupsInfos"); }
        }

        private ObservableCollection<SnapshotElement> _snapshotsInfos;
        public ObservableCollection<SnapshotElement> SnapshotsInfos
        {
            get { return _snapshotsInfos; }
            set
            {
                // LastSnapshot and HasSnapshots are derived from this collection, so all three
                // names are raised together.
                SetProperty(ref _snapshotsInfos, value, new[] { "SnapshotsInfos", "LastSnapshot", "HasSnapshots" });
            }
        }

        private SnapshotElement _selectedSnapshot;
        public SnapshotElement SelectedSnapshot
        {
            get { return _selectedSnapshot; }
            set
            {
                // A reference compare, so reassigning the same element raises nothing.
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
            set { _sizePercentage = value; OnPropertyChanged("SizePercentage"); }
        }

        public IRemotingSaveSet RemotingSaveSet => _remotingSaveSet;

        /// <summary>
        /// The null-conditional fallbacks apply only if the field is null, which the constructor
        /// prevents.
        /// </summary>
        public SaveSetStorageType StorageType => _remotingSaveSet?.StorageType ?? SaveSetStorageType.None;

        public SaveSetType SaveSetType => _remotingSaveSet?.SaveSetType ?? SaveSetType.FilesAndFolders;

        private int _backupOrder;
        public int BackupOrder
        {
            get { return _backupOrder; }
            set
            {
                _backupOrder = value;
                OnPropertyChanged("BackupOrder");
            }
        }

        private bool _scheduleBackupTimeOutOfRange;
        public bool ScheduleBackupTimeOutOfRange
        {
            get { return _scheduleBackupTimeOutOfRange; }
            set
            {
                _scheduleBackupTimeOutOfRange = value;
                OnPropertyChanged("ScheduleBackupTimeOutOfRange");
            }
        }

        #endregion

        /// <summary>
        /// Only local storage shows a path; any other storage type shows the localized "online"
        /// text. ChangeBackupLocation stores this value before and after a change to log both.
        /// </summary>
        public string StorageLocation => StorageType == SaveSetStorageType.Local ? (_remotingSaveSet == null ? String.Empty : _remotingSaveSet.LocalStoragePath) : Strings.online;

        #endregion Properties

        #region COMMANDS

        #region Backup

        public ICommand ShowBackupPlanificationCommand
        {
            get
            {
                // Commands are created on the first read and cached, so their CanExecute and
                // Execute handlers are attached once.
                if (_showBackupPlanificationCommand == null)
                {
                    _showBackupPlanificationCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowPlanification.ToString());
                    // CanExecute depends on the save set being online and, for this action, on
                    // being synchronized and having the planning view permission (see CanModify).
                    _showBackupPlanificationCommand.CanExecuteTargets += () => CanModify(UserActionType.ShowSaveSetPlanningView);
                    _showBackupPlanificationCommand.ExecuteTargets += () => ShowBackupPlanification();
                }
                return _showBackupPlanificationCommand;
            }
        }

        private void ShowSaveSet()
        {
            _modelSelector.ShowSaveSet(this);
        }

        public ICommand ShowSaveSetCommand
        {
            get
            {
                if(_showSaveSetCommand == null)
                {
                    _showSaveSetCommand = new GarroTiaCommandDelegate();
                    _showSaveSetCommand.CanExecuteTargets += () => CanModify(UserActionType.ShowSaveSet);
                    _showSaveSetCommand.ExecuteTargets += ShowSaveSet;
                }
                return _showSaveSetCommand;
            }
        }      

        public ICommand ChangeBackupLocationCommand
        {
            get
            {
                if (_changeBackupLocationCommand == null)
                {
                    _changeBackupLocationCommand = new GarroTiaCommandDelegate(HistoryCommand.ExecuteNow.ToString());
                    // CheckConnection is set on the command itself; what the command does with it
                    // is decided inside GarroTiaCommandDelegate.
                    _changeBackupLocationCommand.CheckConnection = true;
                    _changeBackupLocationCommand.CanExecuteTargets += () => CanModify(UserActionType.ChangeBackupLocation);
                    _changeBackupLocationCommand.ExecuteTargets += ChangeBackupLocation;
                }
                return _changeBackupLocationCommand;
            }
        }

        public void ChangeBackupLocation()
        {
            try
            {
                // The dialog fills newLocation by ref. Cancelling or returning an empty path
                // leaves the save set untouched and logs nothing.
                var folderDialog = GetService<IFolderDialogService>();
                var newLocation = "";
                var result = folderDialog.Show(ref newLocation, string.Empty, Strings.wizard_header_storagetype, Environment.SpecialFolder.MyComputer, true, true);
                if (result == true && !string.IsNullOrEmpty(newLocation))
                {
                    // Writability is asked of the remoting client, so it is tested on the client's
                    // side, not by this process directly.
                    if (!_modelSelector.RemotingClientInstance.IsFolderWritable(newLocation))
                    {
                        GetService<IDialogService>()
                            .ShowMessage(Strings.local_folder_not_writable, Strings.create_saveset_already_exist_title,
                                MessageBoxButton.OK, MessageType.Error);
                        return;
                    }
 
                        // Captured before SetLocalStoragePath so the user action log can record
                        // both the old and the new location.
                        string previousValue = StorageLocation;
                        _remotingSaveSet.SetLocalStoragePath(newLocation);
                        OnPropertyChanged("StorageLocation");
                        // The follow-up backup offer is skipped when a transfer is already
                        // running. If accepted, LaunchBackup is called with confirmation off,
                        // because this Yes/No dialog already served as the confirmation.
                        if (!_modelSelector.TransferInProgress && GetService<IDialogService>().ShowMessage(Strings.dashboard_BackupQuestion, Strings.backup_title,
                            MessageBoxButton.YesNo) ==
                            MessageBoxResult.Yes)
                        {
                            LaunchBackup(false, false);
                        }
 
                    // Logged whether or not the user accepted the immediate backup.
                    UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ChangeBackupLocation, new { oldLocation = previousValue, newLocation = StorageLocation });
                    
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access errors thrown by the dialog or the remoting calls get the not-writable
                // message; any other exception is shown as a generic error.
                GetService<IDialogService>().ShowMessage(Strings.local_folder_not_writable);
            }
            catch (Exception ex)
            {
                GetService<IDialogService>().ShowError(ex);
            }
        }

        public ICommand LaunchBackupCommand
        {
            get
            {
                if (_launchBackupCommand == null)
                {
                    // The command is given IgnoreCheckConnetion as a second argument alongside its
                    // history name.
                    _launchBackupCommand = new GarroTiaCommandDelegate(HistoryCommand.ExecuteNow.ToString(),IgnoreCheckConnetion);
                    _launchBackupCommand.CheckConnection = true;
                    _launchBackupCommand.CanExecuteTargets += () => CanModify(UserActionType.LaunchBackup);
                    _launchBackupCommand.ExecuteTargets += LaunchBackup;
 
                }
                return _launchBackupCommand;
            }
        }

        /// <summary>
        /// True only when a save set is present and it is disconnectable.
        /// </summary>
        public bool IgnoreCheckConnetion()
        {
            return _remotingSaveSet != null && _remotingSaveSet.IsDisconnectable;
        }

        public ICommand ExpandCommand
        {
            get
            {
                if (_expandCommand == null)
                {
                    // Nothing is attached to CanExecuteTargets, and ExpandSaveSet does nothing
                    // with the flag it receives.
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
                    _showLastBackupReportCommand = new GarroTiaCommandDelegate(HistoryCommand.ViewFullReport.ToString());
                    _showLastBackupReportCommand.ExecuteTargets += ShowFullBackupReport;
                    // Enabled only once at least one successful backup exists, as set by Refresh.
                    _showLastBackupReportCommand.CanExecuteTargets += () => LastCompleteBackup.HasValue;
                }
                return _showLastBackupReportCommand;
            }
        }

        #endregion // Backup
        #endregion // COMMANDS

        #region METHODS
        
        /// <summary>
        /// Returns whether a user action is currently allowed on this save set. With no selector or
        /// no access list, everything is allowed.
        /// </summary>
        public bool CanModify(UserActionType actionType, bool isOffline = false)
        {
            try
            {
                if (_modelSelector == null || _modelSelector.UserAccessList == null)
                    return true;

                // With isOffline set, the only requirement is Offline status. Otherwise the save
                // set must be Online, must not be the one named as in transfer, and the licence
                // must be valid. For example, an Online save set whose name equals
                // SaveSetNameInTransfer is refused for every action.
                var saveSetStateOk = isOffline ?
                    (Status == SaveSetStatus.Offline) :
                    (Status == SaveSetStatus.Online &&
                     (_modelSelector.SaveSetNameInTransfer != SaveSetName) &&
                     _modelSelector.IsLicenceOk);

                // Listed actions also need their access-list flag. Actions not listed, such as
                // LaunchBackup, depend only on the state computed above.
                switch (actionType)
                {
                    case UserActionType.ShowSaveSetPlanningView:
                        saveSetStateOk = saveSetStateOk && _modelSelector.UserAccessList.EnableSaveSetChangePlanificationView && SynchronizationState == SynchronizationState.Synchronized;
                        break;
                    case UserActionType.ChangeSaveSet:
                        saveSetStateOk = saveSetStateOk && _modelSelector.UserAccessList.EnableSaveSetWizardView;
                        break;
                    case UserActionType.ShowSaveSetChangeSelectionView:
                        saveSetStateOk = saveSetStateOk && _modelSelector.UserAccessList.EnableSaveSetChangeSelectionView;
                        break;
                    case UserActionType.ShowSaveSetAdvancedOptionView:
                        saveSetStateOk = saveSetStateOk && _modelSelector.UserAccessList.EnableSaveSetAdvancedOptionsView;
                        break;
                    case UserActionType.RenameSaveSet:
                        saveSetStateOk = saveSetStateOk && _modelSelector.UserAccessList.EnableSaveSetRename;
                        break;
                    case UserActionType.ShowSaveSet:
                        saveSetStateOk = saveSetStateOk && _modelSelector.UserAccessList.EnableSaveSetShow;
                        break;
                    case UserActionType.ChangeBackupLocation:
                        saveSetStateOk = saveSetStateOk && _modelSelector.UserAccessList.EnableChangeBackupLocation;
                        break;
                }

                return saveSetStateOk;
            }
            catch (Exception)
            {
                // Any exception while evaluating makes the action blocked rather than allowed.
                return false;
            }
        }


        /// <summary>
        /// Replaces the whole snapshot collection, optionally restricted to one drive letter, and
        /// selects its first element, or null when it is empty.
        /// </summary>
        public void RefreshSnapshotList(string letterDrive = null)
        {
            SnapshotsInfos = ReportsInfosDataFactory.GetSnapshotsInfosDataCollection(_modelSelector,
              _remotingSaveSet, letterDrive);
            SelectedSnapshot = SnapshotsInfos.FirstOrDefault();
        }



        private void ShowBackup(bool isLimitedStorage)
        {
            // Checked again here because LaunchBackup awaits the drive check, and a transfer could
            // start during that wait.
            if (CheckPendingTransfer()) return;
            // Selection counters are cancelled before the transfer starts, and Backup receives the
            // real remoting client rather than RemotingClientInstance.
            _remotingSaveSet.CancelSelectionCounters();
            (_remotingSaveSet).Backup(_modelSelector.RemotingClientRealInstance, isLimitedStorage);
        }

        private void ShowRestore(string restorePath, RestoreOptions restoreOption)
        {
            // The restore call is wrapped in an action so the shared overload can apply the same
            // transfer check and counter cancellation before running it.
            Action action = () => _remotingSaveSet.Restore(_modelSelector.RemotingClientRealInstance, restorePath, restoreOption);
            ShowRestore(action);
        }

        private void ShowRestore(Action action)
        {
            if (CheckPendingTransfer()) return;
            _remotingSaveSet.CancelSelectionCounters();
            action.Invoke();
        }

        private void ExpandSaveSet(bool isExpanded)
        {
        }

        public bool CheckPendingTransfer()
        {
            // When a transfer is active or pending, the user is told and true is returned, so
            // callers abort.
            if (_modelSelector.CheckActiveOrPendingTransfer())
            {
                GetService<IDialogService>().ShowMessage(Strings.unavailable_during_transfer);
                return true;
            }
            return false;
        }

        private void ShowFullBackupReport()
        {
            // LastBackupInfo is the newest backup report, failed or not, so the opened report may
            // be one that ended in error.
            if (LastBackupInfo != null)
            {
                _modelSelector.OpenReport(LastBackupInfo.ReportInfo.UUID);
            }
        }

        /// <summary>
        /// Builds the "next backup" text. With a scheduled UTC fire time, it is converted to local
        /// time and formatted with the "g" pattern, which is the short date plus short time, in the
        /// UI culture.
        /// </summary>
        public string GetSchedulerConfig()
        {
            string nextBackup;
            var applicationPreferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;
            var date = _remotingSaveSet.GetNextBackupFireUTCTime();
            if (date != null)
            {
                var time = ((DateTime)date).ToLocalTime();
                nextBackup = time.ToString("g", Thread.CurrentThread.CurrentUICulture);
                // Flags the next run as falling in the standby window only when standby is enabled
                // and its local time of day lies between the standby start and finish times.
                ScheduleBackupTimeOutOfRange = time.TimeOfDay.IsInRange(applicationPreferences.Server.StandByStartTime,
                    applicationPreferences.Server.StandByFinishTime) &&
                                               applicationPreferences.Server.IsStandByTime;
            }
            else
            {
                // With no scheduled time, the manual-schedule text is shown and the out-of-range
                // flag is cleared.
                nextBackup = Strings.saveset_scheduleManual;
                ScheduleBackupTimeOutOfRange = false;
            }
            return nextBackup;
        }

        public void RefreshSchedulerConfig()
        {
            OnPropertyChanged("NextBackup");
        }

        /// <summary>
        /// Builds a short, semicolon-separated summary of what is backed up, or the "none" text
        /// when nothing qualifies.
        /// </summary>
        private string FormatEmplacements(IEnumerable<ISelectionItem> selections)
        {
            if (selections == null) return Strings.txt_none;

            StringBuilder sb = new StringBuilder();
            foreach (ISelectionItem s in selections)
            {
                // Only items that are not excluded, not inherited and not VM directories or files
                // are listed.
                if (!s.Excluded && s.State != SelectionItemState.Inherited)
                if (s.Type != FileAttributeType.VMDirectory && s.Type != FileAttributeType.VMFile)
                {
                    try
                    {
                        Uri uri = new Uri(s.ItemPath);
                        // The trailing separator is trimmed so a folder path still yields its
                        // name. For example, C:\Users\Docs\ gives "Docs (C:\); ", and
                        // \\server\share\folder gives "folder (\\server); ".
                        string filename = Path.GetFileName(s.ItemPath.TrimEnd(Path.DirectorySeparatorChar));
                        string root = uri.IsUnc
                            ? @"\\" + uri.Host
                            : Path.GetPathRoot(s.ItemPath);
                        sb.Append($"{filename} ({root}); ");
                    }
                    catch { }
                }
            }

            string result = sb.ToString();

            // Removes the separator left after the last item.
            if (result.EndsWith("; "))
                result = result.Remove(result.Length - 2, 2);

            if (!String.IsNullOrEmpty(result)) return result; else return Strings.txt_none;
        }

        public bool? ShowBackupPlanification()
        {
            // Requires Refresh to have created BackupPlanification; its parameters are reloaded so
            // the dialog starts from the current configuration.
            BackupPlanification.DialogTitle = Strings.schedule_options;
            BackupPlanification.ReloadParams();

            // When the snapshot limit test fails, false is returned without opening the dialog.
            if (!BackupPlanification.TestMaxSnapshots())
                return false;

            bool? result = GetService<IDialogService>().Show(BackupPlanification);
            if (result == true)
            {
                // If synchronizing the configuration fails, false is returned before saving, and
                // NextBackup is not refreshed.
                if (!_modelSelector.SynchronizeConfiguration())
                    return false;

                _modelSelector.RemotingClientInstance.SaveConfiguration();
            }
            // Raised after a confirmed save and also after a cancel, so the next-backup text is
            // always read again.
            OnPropertyChanged("NextBackup");
            return result;
        }

        /// <summary>
        /// Starts a backup with confirmation and the user's limited-storage flag. The overload
        /// returns at its first await or its first early exit, so the log entry is added at that
        /// point whether or not the backup is finally started.
        /// </summary>
        public async void LaunchBackup()
        {
            LaunchBackup(true, _modelSelector.RemotingClientInstance.UserInfo.IsLimitedStorage);
            LogStartTransfer(OperationType.BACKUP);
        }

        /// <summary>
        /// Checks run in order: pending transfer, offline backup drive, local drive, confirmation
        /// dialog, standby window. Any failure shows a message or ends silently after the user
        /// declines.
        /// </summary>
        public async void LaunchBackup(bool showConfirmation, bool isLimitedStorage)
        {
            if (CheckPendingTransfer()) return;

            // An offline-backup save set needs its offline drive connected before anything else is
            // checked.
            if (_remotingSaveSet.IsBackupOffline && !BackupOfflineHelper.IsBackupOfflineDriveConnected)
            {
                GetService<IDialogService>().ShowMessage(Strings.backup_offline_disk_not_found);
                return;
            }

            if (_remotingSaveSet.StorageType == SaveSetStorageType.Local)
            {
                // The local drive test runs on a worker task and is awaited, so the UI thread
                // stays free while the path is probed.
                if (!await Task<bool>.Factory.StartNew(() => _remotingSaveSet.IsLocalDriveConnected(_remotingSaveSet.LocalStoragePath)))
                {
                    GetService<IDialogService>().ShowMessage(Strings.backup_local_disk_not_found);
                    return;
                }
            }

            if (showConfirmation)
                if (!ConfirmBackup()) return;

            // Applies even when showConfirmation is false, so the standby question can still
            // appear after ChangeBackupLocation's own prompt.
            if (!ConfirmStandbyPeriod())
                return;

            ShowBackup(isLimitedStorage);
        }

        public bool LaunchRestore(string restorePath, RestoreOptions restoreOption)
        {
            return LaunchRestore(true, restorePath, restoreOption);
        }

        /// <summary>
        /// Returns false when a transfer is pending or the user declines; true means the restore
        /// call was issued, not that it succeeded.
        /// </summary>
        public bool LaunchRestore(bool showConfirmation, string restorePath, RestoreOptions restoreOption)
        {
            if (CheckPendingTransfer()) return false;
            if (showConfirmation) if (!ConfirmRestore()) return false;

            ShowRestore(restorePath, restoreOption);
            return true;
        }

        #endregion METHODS

        #region HOME VIEW METHODS

        /// <summary>
        /// Filters the loaded reports by operation type, sorts them newest first by BeginTime and
        /// takes the first. With lastSucceded set, reports with Error are passed over, giving the
        /// newest successful one. Null is returned when nothing is loaded or nothing matches.
        /// </summary>
        public ReportInfoData GetLastReportInfo(bool lastSucceded, ReportOperationType infoType)
        {
            if (_BackupsInfos != null && _BackupsInfos.Count > 0)
            {
                var lastInfo = _BackupsInfos
                                 .Where((ReportInfoData info) => info.InfoType == infoType)
                                 .OrderByDescending(info => info.ReportInfo.BeginTime)
                                 .FirstOrDefault((ReportInfoData info) => !lastSucceded || !info.Error);

                return lastInfo;
            }
            return null;
        }

        #endregion // HOME VIEW METHODS

        public override void Refresh()
        {
            // The save set is fetched again by id, so deleted save sets are detected; the
            // _remotingSaveSet field itself is not replaced.
            var remotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(SaveSetId);
            if (remotingSaveSet == null)
                return; //edge case where save set is deleted while navigating

            if (_selectionsIO == null)
                _selectionsIO = new RangeObservableCollection<ISelectionItem>();
            _selectionsIO.Clear();
            _selectionsIO.AddRange(remotingSaveSet.GetSelectionsWithFilters().EmptyIfNull());

            var se = remotingSaveSet.SaveSetElement;
            // Totals come from the save set element of the freshly fetched save set.
            TotalFiles = se.FileCount;
            TotalSize = se.TotalSize;

            // Backup infos must be loaded before GetLastReportInfo, which reads them.
            BackupsInfos = ReportsInfosDataFactory.GetInfosDataCollection(_modelSelector,
            SaveSetName, remotingSaveSet);

            // Two lookups are made: the newest backup of any outcome drives the status text, and
            // the newest successful one supplies LastCompleteBackup.
            LastBackupInfo = GetLastReportInfo(false, ReportOperationType.BACKUP);
            var lastSucceded = GetLastReportInfo(true, ReportOperationType.BACKUP);
            LastCompleteBackup = (lastSucceded == null) ?
                                                             (DateTime?)null :
                                                             (DateTime?)lastSucceded.BeginTime;

            if (LastBackupInfo != null)
            {
                LastBackupStatusDescription = LastBackupInfo.StatusShort;
            }
            else
            {
                LastBackupInfo = null;
                LastBackupStatusDescription = Strings.backup_NotDone;
            }

            // there is serious data update => reset model & view
            // this is done mostly when save set is changed.
            if (BackupPlanification == null)
                BackupPlanification = new PlanificationViewModel(_modelSelector, this);
            if (_restoreLocationModel == null)
                _restoreLocationModel = new RestoreLocationViewModel(_modelSelector, this);
            if (_restoreRulesModel == null)
                _restoreRulesModel = new RestoreRulesViewModel();

            // Reloaded on every refresh, including when the planning view model already existed.
            BackupPlanification.ReloadParams();

            // update view for each tab
            OnPropertyChanged("");
        }

        #region DIALOGS

        /// <summary>
        /// Asks the user to confirm a restore unless the "don't display" preference is set. Only an
        /// explicit false from the dialog cancels; any other result proceeds.
        /// </summary>
        bool ConfirmRestore()
        {
            if (!_modelSelector.RemotingClientInstance.ApplicationPreferences.Server.DontDisplayRestoreMessage)
            {
                BackupMessageBoxViewModel messageBox = new BackupMessageBoxViewModel(_modelSelector)
                {
                    DialogTitle = Strings.restore,
                    Message = Strings.dashboard_RestoreQuestion,
                    MessageType = MessageType.Question,
                    PreferenceGetter =
                        ((IApplicationPreferences p) => p.Server.DontDisplayRestoreMessage),
                    PreferenceSetter = (p, value) => p.Server.DontDisplayRestoreMessage = value,
                    OperationType = OperationType.RESTORE
                };

                if (GetService<IDialogService>().Show(messageBox) == false)
                    return false;

                // The dialog's state is saved and the preferences persisted, so a ticked "don't
                // display" box takes effect for later restores.
                messageBox.Save();

                _modelSelector.RemotingClientInstance.SavePreferences();
            }
            return true;
        }

        /// <summary>
        /// Same flow as ConfirmRestore, using the backup question and the backup "don't display"
        /// preference.
        /// </summary>
        bool ConfirmBackup()
        {
            if (!_modelSelector.RemotingClientInstance.ApplicationPreferences.Server.DontDisplayBackupMessage)
            {
                BackupMessageBoxViewModel messageBox = new BackupMessageBoxViewModel(_modelSelector)
                {
                    DialogTitle = Strings.backup_title,
                    Message = Strings.dashboard_BackupQuestion,
                    MessageType = MessageType.Question,
                    PreferenceGetter =
                        ((IApplicationPreferences p) => p.Server.DontDisplayBackupMessage),
                    PreferenceSetter = (p, value) => p.Server.DontDisplayBackupMessage = value,
                    OperationType = OperationType.BACKUP
                };

                if (GetService<IDialogService>().Show(messageBox) == false)
                    return false;

                messageBox.Save();

                _modelSelector.RemotingClientInstance.SavePreferences();
            }
            return true;
        }

        /// <summary>
        /// Outside the standby window, or with standby disabled, this passes without asking. Inside
        /// it, the user must answer Yes to back up manually.
        /// </summary>
        bool ConfirmStandbyPeriod()
        {
            // Preferences come from the remoting save set here, while GetSchedulerConfig reads
            // those of the remoting client instance.
            var applicationPreferences = _remotingSaveSet.ApplicationPreferences;
            if (applicationPreferences.Server.IsStandByTime &&
                DateTime.Now.TimeOfDay.IsInRange(applicationPreferences.Server.StandByStartTime,
                    applicationPreferences.Server.StandByFinishTime))
            {
                var message = String.Format(Strings.manual_backup_during_standby_period,
                    applicationPreferences.Server.StandByStartTime.ToTimeOfDayString(),
                    applicationPreferences.Server.StandByFinishTime.ToTimeOfDayString());
                return GetService<IDialogService>().ShowMessage(message, Strings.confirmation, MessageBoxButton.YesNo,
                           MessageType.Question) == MessageBoxResult.Yes;
            }
            return true;
        }

        #endregion // DIALOGS

        /// <summary>
        /// Holder window this view model is shown in; it is not used by the shown code.
        /// </summary>
        public HolderWindowViewModel HolderWindow { get; set; }
        public override string ToString()
        {
            return SaveSetName;
        }

        #region IDisposable Support

        public void Dispose()
        {
        }
        #endregion

        #region Restore

        private BackupSelectionType _backupSelectionType;
        /// <summary>
        /// Choosing a selection type also picks the matching SelectedBackup. Any value other than
        /// the three handled ones throws before the notification.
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
                        break;
                    case BackupSelectionType.OlderBackup:
                        // Uses the current item of the default collection view over _backups,
                        // which is the item currently selected in a control bound to that list.
                        SelectedBackup = CollectionViewSource.GetDefaultView(_backups).CurrentItem as ReportInfoData;
                        break;
                    case BackupSelectionType.SpecificVersion:
                        // A specific version is identified by SpecificVersionSelectedDate, so no
                        // report is selected.
                        SelectedBackup = null;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                OnPropertyChanged("BackupSelectionType");
            }
        }

        /// <summary>
        /// Starts at today's date, so SpecificVersion describes today until the user picks another
        /// date.
        /// </summary>
        private DateTime _specificVersionSelectedDate = DateTime.Today;
        public DateTime SpecificVersionSelectedDate
        {
            get { return _specificVersionSelectedDate; }
            set
            {
                _specificVersionSelectedDate = value;
                OnPropertyChanged("SpecificVersionSelectedDate");
                // The description of a specific version is built from this date, so it must be
                // refreshed too.
                OnPropertyChanged("SelectedBackupDescription");
            }
        }

        private IEnumerable<ReportInfoData> _backups;
        public IEnumerable<ReportInfoData> Backups
        {
            get { return _backups; }
            set
            {
                // Dependent names are raised only when the list actually changed and the new list
                // is not null.
                if (SetProperty(ref _backups, value, new[] {"Backups"}))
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

        public bool HasSnapshots => _snapshotsInfos != null && _snapshotsInfos.Any();
        /// <summary>
        /// Backups is ordered newest first by LogarroTias, so the first element is the most recent
        /// backup.
        /// </summary>
        public ReportInfoData LastBackup => _backups?.FirstOrDefault();
        public SnapshotElement LastSnapshot => _snapshotsInfos?.FirstOrDefault();

        private ReportInfoData _selectedBackup;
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
        /// Text for the chosen restore source, following BackupSelectionType.
        /// </summary>
        public string SelectedBackupDescription
        {
            get
            {
                switch (_backupSelectionType)
                {
                    case BackupSelectionType.LastBackup:
                        // With no backup the date part is formatted from null, leaving empty
                        // brackets after the label.
                        return Strings.last_backup + string.Format(" [{0:f}]", LastBackup?.BeginTime);
                    case BackupSelectionType.OlderBackup:
                        // Uses the chosen report's begin time in the localized date format.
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
        /// Loads the restore state from BackupsInfos, keeping only backup reports, newest first. It
        /// requires Refresh to have run, as it reads BackupsInfos and the restore location model
        /// without null checks.
        /// </summary>
        public void LogarroTias()
        {
            // Backups is set to null first, so the following assignment always counts as a change
            // and raises its dependent names.
            Backups = null;
            Backups = BackupsInfos.Where(b =>
                b.InfoType == ReportOperationType.BACKUP)
                .OrderByDescending(bi => bi.BeginTime)
                .ToList();

            // Outlook mail save sets restore to an Outlook location by default; all others restore
            // to their original location.
            _restoreLocationModel.RestoreLocationType = SaveSetType == SaveSetType.OutlookMail ? RestoreLocationType.RestoreOutlookLocation : RestoreLocationType.RestoreOriginalLocation;

            // Selects the newest backup, or null when there are none.
            SelectedBackup = _backups.FirstOrDefault();
        }

        #endregion Restore

        #region UserActionLog

        /// <summary>
        /// Records a selection change as a user action, with each item's path and exclusion flag
        /// and each filter's string form. Both sequences are read through Select, so neither may be
        /// null.
        /// </summary>
        protected void LogSelection(IEnumerable<ISelectionItem> selections, IEnumerable<FileFilter> filters, OperationType operation)
        {
            var par = new
            {
                SaveSetName = _remotingSaveSet?.SaveSetName,
                Operation = operation,
                Selection = selections.Select(s => new
                {
                    Excluded = s.Excluded,
                    ItemPath = s.ItemPath
                }).ToArray(),
                Filters = filters.Select(f => new { filter = f.ToString() }).ToArray()
            };

            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ShowSaveSetChangeSelectionView, par);
        }
        /// <summary>
        /// Always logged under the LaunchBackup action type; the operation argument only appears in
        /// the logged parameters.
        /// </summary>
        private void LogStartTransfer(OperationType operation)
        {
            var par = new
            {
                SaveSetName = SaveSetName,
                Operation = operation
            };

            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.LaunchBackup, par);
        }
 
        #endregion // UserActionLog

        #region Common explorer methods

        /// <summary>
        /// The pro version always reports a selection; otherwise the save set must return at least
        /// one selection item.
        /// </summary>
        public bool HasSelection => SoftwareInfo.IsProVersion || RemotingSaveSet.GetSelectionsWithFilters().Any();

        /// <summary>
        /// Appends items to the save set selection. The order matters: the selection manager is
        /// reset, the current items are read and extended, written back and saved, and then Refresh
        /// reloads _selectionsIO and the other bound data.
        /// </summary>
        public void AddToSelection(IList<ISelectionItem> createSelectionItem)
        {
            RemotingSaveSet.ResetSelectionManager(true);
            IList<ISelectionItem> items = RemotingSaveSet.GetSelectionItems();
            // Items are appended as given; the shown code does not check for duplicates of
            // existing selections.
            items.AddRange(createSelectionItem);

            RemotingSaveSet.SetSelectionItems(true, items);

            RemotingSaveSet.SaveSelectionManager();

            // add it to backup selection
            Refresh();
        }

        #endregion Common explorer methods
    }

}
