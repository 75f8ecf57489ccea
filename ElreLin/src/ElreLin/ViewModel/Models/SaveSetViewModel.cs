/*
 * Backs the screens for one save set with lazily built commands that open dialogs for options,
 * backup selections, renaming, the snapshot browser and a select-then-back-up-now flow. Most
 * handlers follow one order: show a dialog through IDialogService, treat only a true result as
 * accepted, call SynchronizeConfiguration and stop if it returns false, then write the change to
 * the remoting save set or client and call SaveConfiguration. State shared between calls includes
 * _saveSetBrowserViewModel, set by OpenSnapshotBrowser and reloaded by DownloadSnapshot, and
 * _volumesVM, which is built once and reused by ShowBackupSelections.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GarraLia.Common;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.Utils;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.Explorer;
using GarraLia.ViewModel.Common.PlanningModel;
using GarraLia.ViewModel.Common.SaveSetOptionsModel;

namespace ElreLin.ViewModel.Models
{
    public class SaveSetViewModel : SaveSetViewModelBase
    {
        /// <summary>
        /// Each command field stays null until its property getter first runs, so its handlers are
        /// attached exactly once and the same instance is returned afterwards.
        /// </summary>
        GarroTiaCommandDelegate _showBackupSelectionCommand;
        GarroTiaCommandDelegate _showSelectionsAndBackupCommand;
        GarroTiaCommandDelegate _renameSaveSetCommand;
        GarroTiaCommandDelegate _showSaveSetBrowserCommand;
        GarroTiaCommandDelegate _showOptionsCommand;
        /// <summary>
        /// Holds the browser opened most recently by OpenSnapshotBrowser so DownloadSnapshot can
        /// reload its items; it is null until that method has run.
        /// </summary>
        SaveSetBrowserViewModel _saveSetBrowserViewModel;

        public SaveSetViewModel(long saveSetId, string saveSetName, IViewModelSelector modelSelector) : base(saveSetId, saveSetName, modelSelector) {
        }
        public ICommand ShowSaveSetBrowserCommand { get { 
            if (_showSaveSetBrowserCommand == null) {
                _showSaveSetBrowserCommand = new GarroTiaCommandDelegate(HistoryCommand.SAVESET_BROWSER.ToString());
                _showSaveSetBrowserCommand.ShowWaitCursor = true;
                // The command is enabled only while CanModify allows the SaveSetBrowser action, so
                // the UI greys it out otherwise.
                _showSaveSetBrowserCommand.CanExecuteTargets += () => CanModify(UserActionType.SaveSetBrowser);
                _showSaveSetBrowserCommand.ExecuteTargets += ShowSaveSetBrowser;
            }
            return _showSaveSetBrowserCommand;
        }
        }
        public ICommand ShowBackupSelectionCommand
        {
            get
            {
                if (_showBackupSelectionCommand == null)
                {
                    _showBackupSelectionCommand = new GarroTiaCommandDelegate(HistoryCommand.BACKUP_SELECTION.ToString());
                    _showBackupSelectionCommand.ShowWaitCursor = true;
                    _showBackupSelectionCommand.CanExecuteTargets += () => CanModify(UserActionType.SaveSetModify);
                    _showBackupSelectionCommand.ExecuteTargets += ShowBackupSelections;
                }
                return _showBackupSelectionCommand;
            }
        }
        public ICommand ShowSelectionsAndBackupCommand {
            get
            {
                if (_showSelectionsAndBackupCommand == null)
                {
                    _showSelectionsAndBackupCommand = new GarroTiaCommandDelegate(HistoryCommand.BACKUP_SELECTION.ToString());
                    _showSelectionsAndBackupCommand.ShowWaitCursor = true;
                    // Unlike the other commands, this one has no permission check and can always
                    // execute.
                    _showSelectionsAndBackupCommand.CanExecuteTargets += () => true;
                    _showSelectionsAndBackupCommand.ExecuteTargets += ShowSelectionsAndBackup;
                }
                return _showSelectionsAndBackupCommand;
            }
        }
        public ICommand RenameSaveSetCommand
        {
            get
            {
                if (_renameSaveSetCommand == null)
                {
                    _renameSaveSetCommand = new GarroTiaCommandDelegate(HistoryCommand.Cmd_RENAME_SAVESET.ToString());
                    _renameSaveSetCommand.ExecuteTargets += RenameSaveSet;
                    _renameSaveSetCommand.CanExecuteTargets += () => CanModify(UserActionType.SaveSetProperties);
                }
                return _renameSaveSetCommand;
            }
        }
        public ICommand ShowOptionsCommand { get { 
            if (_showOptionsCommand == null) {
                _showOptionsCommand = new GarroTiaCommandDelegate(HistoryCommand.CONFIGURE_OPTIONS.ToString());
                _showOptionsCommand.CanExecuteTargets += () => CanModify(UserActionType.ConfigureOptions);
                _showOptionsCommand.ExecuteTargets += ShowOptions;
            }
            return _showOptionsCommand;
        }
        }
        public bool SavePermissions {
            get {
                // Read from the remoting save set on every access rather than cached, so it
                // reflects the latest remote value.
                return _remotingSaveSet.SavePermissions;
            }
        }
        /// <summary>
        /// Show current saveset settings
        /// </summary>
        public void ShowOptions() {
            SaveSetOptionsViewModel optionsVM = new SaveSetOptionsViewModel(_modelSelector, _remotingSaveSet);
            optionsVM.DialogTitle = Strings.configure_options;
            // Show returns a nullable bool; only true counts as accepted, while false or null
            // falls to the else branch and discards the edits.
            if (GetService<IDialogService>().Show(optionsVM) == true) {
                // If synchronisation fails, the dialog's edits are dropped by Reload and nothing
                // is written to the save set.
                if (!_modelSelector.SynchronizeConfiguration()) {
                    optionsVM.Reload();
                    return;
                }
                // Options are saved into the remoting save set first, and then SaveConfiguration
                // persists the whole configuration.
                optionsVM.Save(_remotingSaveSet, true);
                _modelSelector.RemotingClientInstance.SaveConfiguration();
                OnPropertyChanged("SynchronizationState");
                OnPropertyChanged("IsDisconnectable");
            }
            else {
                optionsVM.Reload();
            }

        }

        public void ShowSaveSetBrowser(){
            // The snapshot list is refreshed before the list dialog is built so it opens with
            // current data.
            RefreshSnapshotList(null);
            SnapshotListViewModel ssVm = new SnapshotListViewModel(_modelSelector, this);
            GetService<IDialogService>().Show(ssVm);
        }
        public bool OpenSnapshotBrowser(SnapshotElement snapshotElement){
            // Replaces any earlier browser reference, so later refreshes from DownloadSnapshot
            // target only the browser opened last.
            _saveSetBrowserViewModel = new SaveSetBrowserViewModel(_modelSelector, this, snapshotElement);
            return GetService<IDialogService>().Show(_saveSetBrowserViewModel) == true;
        }
        /// <summary>
        /// Download a snapshot and refresh the view if needed
        /// </summary>
        /// <param name="snapshotElement"></param>
        /// <param name="refreshBrowser"></param>
        /// <returns></returns>
        public bool DownloadSnapshot(SnapshotElement snapshotElement, bool refreshBrowser) {
            // In offline restore mode nothing is downloaded and the method reports success.
            if (!_modelSelector.DashBoardViewModel.IsOfflineRestore) {
                IDialogService DialogService = GetService<IDialogService>();
                // Fetches the remoting save set again by SaveSetId for the download instead of
                // reusing _remotingSaveSet.
                IRemotingSaveSet snapshotRemotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(SaveSetId);
                // Open a modal dialogbox to show progression
                if (snapshotRemotingSaveSet.IsSnapshotToDownload(snapshotElement.Hash)) {
                    SnapshotProgressDialogViewModel ssprgVm = new SnapshotProgressDialogViewModel(_modelSelector, Strings.snapshot_download_title, Strings.snapshot_downloading, snapshotRemotingSaveSet, snapshotElement);
                    // A cancelled or failed download, meaning any result other than true, returns
                    // false and skips the browser refresh.
                    if (DialogService.Show(ssprgVm) != true)
                        return false;
                }
                if (refreshBrowser)
                    _saveSetBrowserViewModel?.ReloadItems();
            }
            return true;
        }
        /// <summary>
        /// Show selections and if one is defined start backup
        /// </summary>
        void ShowSelectionsAndBackup()
        {
            // Backup starts only if the file explorer dialog was accepted and at least one
            // selection with filters exists afterwards.
            if (ShowDefaultBackupSelections()) {
                if (RemotingSaveSet.GetSelectionsWithFilters().Any()) {
                    OnPropertyChanged("HasSelection");
                    // reset backuplanification params
                    BackupPlanification.ReloadParams();
                    // remove all tasks and create one new for immediate backup
                    ScheduleTask st = new ScheduleTask { Frequency = TaskFrequency.Daily, ScheduleSpan = "1,2,3,4,5", ScheduleTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0), Suspended = false };
                    BackupPlanification.LinkedSaveSet = this;
                    // The task's own MaxSnapshot value is passed to its view model.
                    ScheduleTaskViewModel stVm = new ScheduleTaskViewModel(st, st.MaxSnapshot);
                    stVm.ScheduleTask.Order = 1;
                    BackupPlanification.TasksList.Add(stVm);
                    // Makes the new task the current item in the list's default view, so bound
                    // controls show it as selected.
                    CollectionViewSource.GetDefaultView(BackupPlanification.TasksList).MoveCurrentTo(stVm);
                    // Planning is saved and the configuration persisted before LaunchBackup, so
                    // the backup runs against the stored task.
                    BackupPlanification.Save();
                    _modelSelector.RemotingClientInstance.SaveConfiguration();

                    LaunchBackup();
                }
            }
        }

        /// <summary>
        /// Ask service to delete snapshot and update statistics
        /// </summary>
        /// <param name="snapshot"></param>
        internal void DeleteSnapshot(SnapshotElement snapshot) {
            // After the deletion the snapshot list is reloaded, and the totals are then copied
            // from the save set element, which the service is expected to have updated.
            RemotingSaveSet.DeleteSnapshot(snapshot);
            RefreshSnapshotList(null);
            // Set collection statistics
            TotalFiles = RemotingSaveSet.SaveSetElement.FileCount;
            TotalSize = RemotingSaveSet.SaveSetElement.TotalSize;
            // Refreshes the dashboard so its figures match the new totals.
            _modelSelector.DashBoardViewModel.Refresh();

        }

        bool ShowDefaultBackupSelections()
        {
            IDialogService DialogService = GetService<IDialogService>();
            // The using block disposes the explorer view model once the dialog closes, including
            // when Show throws.
            using (ExplorerViewModelBase explorerVM = new ExplorerViewModelBase(_remotingSaveSet, _modelSelector))
            {
                explorerVM.DialogTitle = Strings.backup_select_files;
                return DialogService.Show(explorerVM) == true;
            }
        }
        /// <summary>
        /// Show backup selection
        /// </summary>
        void ShowBackupSelections(){
            // Shadow save sets use the file explorer dialog; every other type uses the volumes
            // dialog.
            if (SaveSetType == SaveSetType.Shadow) {
                ShowDefaultBackupSelections();
            } else {
                IDialogService DialogService = GetService<IDialogService>();
                // The volumes view model is created on first use and kept, so later calls reuse
                // the same instance.
                if (_volumesVM == null)
                    _volumesVM = _modelSelector.CreateVolumesViewModel(_modelSelector, _selectionsIO, _remotingSaveSet);
                VolumesViewModel volumesVm = (VolumesViewModel)_volumesVM;
                // The title joins the localized caption and the save set name, for example
                // "Caption - Daily".
                volumesVm.DialogTitle = string.Format("{0} - {1}", Strings.wizard_diskstobesaved, SaveSetName);
                if (DialogService.Show(volumesVm) == true) {
                    if (!_modelSelector.SynchronizeConfiguration())
                        return;
                    // ToList copies the current selections before they are passed to the remoting
                    // save set.
                    _remotingSaveSet.SetBackupSelection(_volumesVM.Selections.ToList());
                    _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                                {
                                    ReportId = String.Empty,
                                    EventType = ApplicationEventType.SaveSetProperties,
                                    Timestamp = DateTime.Now,
                                    SaveSetName = SaveSetName,
                                    SaveSetId = SaveSetId,
                                    Severity = ApplicationEventSeverity.Information,
                                    Message = String.Empty
                                });


                    _modelSelector.RemotingClientInstance.SaveConfiguration();
                }
            }
            // Raised after a cancel, after a save and on the Shadow path; only the early return
            // after a failed synchronisation skips it.
            OnPropertyChanged("BackupEmplacement");
        }

        void RenameSaveSet() {
            PromptNewSavesetName renameVM = new PromptNewSavesetName(_modelSelector, SaveSetName);
            try {
                // String.Compare is case-sensitive here, so changing only case, such as "daily" to
                // "Daily", still counts as a rename.
                if (GetService<IDialogService>().Show(renameVM) == true && String.Compare(SaveSetName, renameVM.SaveSetName) != 0) {
                    if (!_modelSelector.SynchronizeConfiguration())
                        return;
                    _modelSelector.RemotingClientInstance.RenameSaveSet(SaveSetId, renameVM.SaveSetName);
                    // The event is logged before SaveSetName is reassigned, so it records the old
                    // name as SaveSetName and the new name as Message.
                    _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                                {
                                    ReportId = String.Empty,
                                    EventType = ApplicationEventType.SaveSetRenamed,
                                    Timestamp = DateTime.Now,
                                    SaveSetName = SaveSetName,
                                    SaveSetId = SaveSetId,
                                    Severity = ApplicationEventSeverity.Information,
                                    Message = renameVM.SaveSetName
                                });


                    // The old and new names are captured before the assignment below overwrites
                    // SaveSetName.
                    UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.SaveSetProperties, new { OldSaveSetName = SaveSetName, NewSaveSetName = renameVM.SaveSetName });
                    SaveSetName = renameVM.SaveSetName;

                    _modelSelector.RemotingClientInstance.SaveConfiguration();
                }
            } catch (NotUniqueException) {
                // Shows the already-exists message using the rejected name; the local name and
                // configuration are left as they were before the rejected step.
                GetService<IDialogService>().ShowMessage(String.Format(Strings.create_saveset_already_exist, renameVM.SaveSetName), Strings.rename_saveset_error_title, MessageBoxButton.OK, MessageType.Error);
            } catch (Exception ex) {
                // Any other exception is shown through the dialog service instead of being
                // rethrown.
                GetService<IDialogService>().ShowError(ex);
            }
        }
    }
}
