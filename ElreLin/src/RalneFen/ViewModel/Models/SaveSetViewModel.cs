/*
 * Exposes the commands for one save set: browse and download snapshots, edit backup selections,
 * select files and start a backup at once, rename, and configure options. Each command is built
 * lazily in its getter, and most are enabled through CanModify for a matching user action.
 * Executing a command opens a dialog through IDialogService. When the user accepts, several paths
 * first call _modelSelector.SynchronizeConfiguration and stop if it returns false, then apply the
 * change to the remoting save set and persist it with RemotingClientInstance.SaveConfiguration.
 * The last snapshot browser opened is kept so a later download can reload its items.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.ViewModel.Common;
using GarroTia.ViewModel.Common.Explorer;
using GarroTia.ViewModel.Common.PlanningModel;
using GarroTia.ViewModel.Common.SaveSetOptionsModel;
using GarroTia.ViewModel.Common.SendReportModel;

namespace RalneFen.ViewModel.Models
{
    /// <summary>
    /// Builds on SaveSetViewModelBase, whose _remotingSaveSet, _modelSelector, _volumesVM and
    /// _selectionsIO state is shared by every method below.
    /// </summary>
    public class SaveSetViewModel : SaveSetViewModelBase
    {
        private GarroTiaCommandDelegate _showBackupSelectionCommand;
        private GarroTiaCommandDelegate _showSelectionsAndBackupCommand;
        private GarroTiaCommandDelegate _renameSaveSetCommand;
        private GarroTiaCommandDelegate _showSaveSetBrowserCommand;
        private GarroTiaCommandDelegate _showOptionsCommand;
        /// <summary>
        /// Set only by OpenSnapshotBrowser and null until then. DownloadSnapshot skips the reload
        /// while it is null.
        /// </summary>
        private SaveSetBrowserViewModel _saveSetBrowserViewModel;

        public SaveSetViewModel(long saveSetId, string saveSetName, IViewModelSelector modelSelector)
            : base(saveSetId, saveSetName, modelSelector)
        {
        }

        public ICommand ShowSaveSetBrowserCommand
        {
            get
            {
                // The command and its handlers are created once, on the first get. Later gets
                // return the same instance, so handlers are never attached twice.
                if (_showSaveSetBrowserCommand == null)
                {
                    _showSaveSetBrowserCommand = new GarroTiaCommandDelegate(HistoryCommand.DownloadSnapshots.ToString());
                    _showSaveSetBrowserCommand.ShowWaitCursor = true;
                    // Enabled only while CanModify allows the OpenSaveSet action. The result is
                    // re-evaluated each time the command's CanExecute is queried.
                    _showSaveSetBrowserCommand.CanExecuteTargets += delegate { return CanModify(UserActionType.OpenSaveSet); };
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
                    _showBackupSelectionCommand = new GarroTiaCommandDelegate(HistoryCommand.ConfigureFilesAndFolders.ToString());
                    _showBackupSelectionCommand.ShowWaitCursor = true;
                    _showBackupSelectionCommand.CanExecuteTargets += delegate
                                                                         {
                                                                             return CanModify(UserActionType.Backup);
                                                                         };
                    _showBackupSelectionCommand.ExecuteTargets += ShowBackupSelections;
                }
                return _showBackupSelectionCommand;
            }
        }

        public ICommand ShowSelectionsAndBackupCommand
        {
            get
            {
                if (_showSelectionsAndBackupCommand == null)
                {
                    _showSelectionsAndBackupCommand = new GarroTiaCommandDelegate(HistoryCommand.ConfigureFilesAndFolders.ToString());
                    _showSelectionsAndBackupCommand.ShowWaitCursor = true;
                    // Unlike the other commands, this one is always executable; no CanModify check
                    // applies.
                    _showSelectionsAndBackupCommand.CanExecuteTargets += delegate
                                                                         {
                                                                             return true;
                                                                         };
                    _showSelectionsAndBackupCommand.ExecuteTargets += ShowSelectionsAndBackup;
                }
                return _showSelectionsAndBackupCommand;
            }
        }

        /// <summary>
        /// Rename saveset
        /// </summary>
        public ICommand RenameSaveSetCommand
        {
            get
            {
                if (_renameSaveSetCommand == null)
                {
                    _renameSaveSetCommand = new GarroTiaCommandDelegate(HistoryCommand.RenameSaveSet.ToString());
                    _renameSaveSetCommand.ExecuteTargets += RenameSaveSet;
                    // Unlike the browse and selection commands, this one and ShowOptionsCommand do
                    // not set ShowWaitCursor.
                    _renameSaveSetCommand.CanExecuteTargets += delegate
                                                               {
                                                                   return CanModify(UserActionType.RenameSaveSet);
                                                               };
                }
                return _renameSaveSetCommand;
            }
        }

        /// <summary>
        /// Configure save set options
        /// </summary>
        public ICommand ShowOptionsCommand
        {
            get
            {
                if (_showOptionsCommand == null)
                {
                    _showOptionsCommand = new GarroTiaCommandDelegate(HistoryCommand.ConfigureOptions.ToString());
                    _showOptionsCommand.CanExecuteTargets += delegate
                                                             {
                                                                 return CanModify(UserActionType.ConfigureOptions);
                                                             };
                    _showOptionsCommand.ExecuteTargets += ShowOptions;
                }
                return _showOptionsCommand;
            }
        }

        public void ShowOptions()
        {
            // The dialog edits options taken from _remotingSaveSet. Nothing is written back unless
            // the accepted path below reaches Save.
            SaveSetOptionsViewModel saveSetOptions = new SaveSetOptionsViewModel(_modelSelector, _remotingSaveSet);
            saveSetOptions.DialogTitle = Strings.configure_options;
            bool? result = GetService<IDialogService>().Show(saveSetOptions);
            if (result == true)
            {
                // If synchronization fails, the edits are discarded through Reload and nothing is
                // saved or persisted.
                if (!_modelSelector.SynchronizeConfiguration())
                {
                    saveSetOptions.Reload();
                    return;
                }
                // Order matters here: the options are applied to the save set before
                // SaveConfiguration persists them. The two notifications then let bindings re-read
                // the properties that may depend on the new options.
                saveSetOptions.Save(_remotingSaveSet);
                _modelSelector.RemotingClientInstance.SaveConfiguration();
                OnPropertyChanged("SynchronizationState");
                OnPropertyChanged("IsDisconnectable");
            }
            else
            {
                // On cancel or close (false or null), Reload drops any unsaved edits left in the
                // dialog model.
                saveSetOptions.Reload();
            }
        }

        public void ShowSaveSetBrowser()
        {
            // Refreshing first ensures the list dialog shows the snapshots as they are now, not a
            // stale cached list.
            RefreshSnapshotList();
            SnapshotListViewModel browse = new SnapshotListViewModel(_modelSelector, this, false);
            GetService<IDialogService>().Show(browse);
        }

        public bool OpenSnapshotBrowser(SnapshotElement snapshotElement)
        {
            // The instance is kept in the field so DownloadSnapshot can call ReloadItems on it
            // after a download.
            _saveSetBrowserViewModel = new SaveSetBrowserViewModel(_modelSelector, this, snapshotElement);
            bool? result = GetService<IDialogService>().Show(_saveSetBrowserViewModel);
            // A null result, for example a dialog closed without a choice, counts as failure just
            // like false.
            if (result != true)
                return false;
            return true;
        }

        public bool DownloadSnapshot(SnapshotElement snapshotElement, bool refreshBrowser)
        {
            // In offline restore mode nothing is fetched and the method reports success without
            // downloading.
            if (!_modelSelector.DashBoardViewModel.IsOfflineRestore)
            {
                IDialogService dialogService = GetService<IDialogService>();
                IRemotingSaveSet myRemotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(SaveSetId);
                // A download dialog appears only when the snapshot with this hash still has to be
                // downloaded. A snapshot already available goes straight to the optional reload.
                if (myRemotingSaveSet.IsSnapshotToDownload(snapshotElement.Hash))
                {
                    SnapshotProgressDialogViewModel downloadDialog = new SnapshotProgressDialogViewModel(_modelSelector, Strings.snapshot_download_title, Strings.snapshot_downloading, myRemotingSaveSet, snapshotElement);
                    bool? result = dialogService.Show(downloadDialog);
                    // A cancelled or unsuccessful download returns false before the browser
                    // reload, so the browser's items stay unchanged.
                    if (result != true)
                    {
                        return false;
                    }
                }
                if (refreshBrowser)
                {
                    _saveSetBrowserViewModel?.ReloadItems();
                }
            }
            return true;
        }

        private void ShowSelectionsAndBackup()
        {
            // Continues only if the selection explorer was accepted; cancelling leaves the
            // planning and the configuration untouched.
            if (ShowDefaultBackupSelections())
            {
                //if the selection is empty => no backup possible.
                if (RemotingSaveSet.GetSelectionsWithFilters().Any())
                {
                    OnPropertyChanged("HasSelection");
                    BackupPlanification.ReloadParams();
                    // The one-shot task is stamped with the current hour and minute, with seconds
                    // set to zero. For example, at 14:37:52 its ScheduleTime is 14:37:00.
                    ScheduleTask backupTask = new ScheduleTask() { Frequency = TaskFrequency.OneShot, ScheduleSpan = "1,2,3,4,5", ScheduleTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0), Suspended = false };
                    // The planning is reloaded and linked to this save set before the task is
                    // added, so the new task is saved against this save set.
                    BackupPlanification.LinkedSaveSet = this;
                    ScheduleTaskViewModel nextBackup = new ScheduleTaskViewModel(backupTask, backupTask.MaxSnapshot);
                    nextBackup.ScheduleTask.Order = 1;
                    BackupPlanification.TasksList.Add(nextBackup);
                    // Makes the new task the current item of the list's default collection view,
                    // so bound controls point at it.
                    CollectionViewSource.GetDefaultView(BackupPlanification.TasksList).MoveCurrentTo(nextBackup);
                    // The schedule is saved and the configuration persisted before LaunchBackup
                    // runs.
                    BackupPlanification.Save();
                    _modelSelector.RemotingClientInstance.SaveConfiguration();
                    LaunchBackup();
                }
            }
        }

        internal void DeleteSnapshot(SnapshotElement snapshot)
        {
            // The totals below are read after the deletion and the list refresh, so they reflect
            // the removed snapshot. The dashboard is refreshed last so it shows the new totals.
            RemotingSaveSet.DeleteSnapshot(snapshot);
            RefreshSnapshotList();
            TotalFiles = RemotingSaveSet.SaveSetElement.FileCount;
            TotalSize = RemotingSaveSet.SaveSetElement.TotalSize;
            _modelSelector.DashBoardViewModel.Refresh();
        }


        bool ShowDefaultBackupSelections()
        {
            IDialogService dialogService = GetService<IDialogService>();

            bool? showResult;
            // The explorer is disposed as soon as the dialog closes. Only its result is kept, in
            // showResult.
            using (ExplorerViewModelBase selectionBrowser = new ExplorerViewModelBase(_remotingSaveSet, _modelSelector, null, null))
            {
                selectionBrowser.DialogTitle = Strings.backup_select_files;
                showResult = dialogService.Show(selectionBrowser);
            }
            // Maps the nullable dialog result to a bool: only true gives true, while false and
            // null give false.
            return (showResult == true) ? true : false;
        }

        void ShowBackupSelections()
        {
            // Default save sets reuse the file explorer and ignore its result here; the other
            // types use the volumes dialog.
            if (SaveSetType == SaveSetType.Default)
            {
                ShowDefaultBackupSelections();
            }
            else
            {
                IDialogService dialogService = GetService<IDialogService>();

                // The volumes view model is created once and cached in _volumesVM, so reopening
                // the dialog keeps its earlier state. The cast below requires the factory to
                // return a VolumesViewModel; any other type throws InvalidCastException.
                if (_volumesVM == null)
                {
                    _volumesVM = _modelSelector.CreateVolumesViewModel(_modelSelector, _selectionsIO, _remotingSaveSet);
                }
                
                VolumesViewModel volumesVM = (VolumesViewModel)_volumesVM;
                volumesVM.DialogTitle = string.Format("{0} - {1}", Strings.wizard_diskstobesaved, SaveSetName);

                bool? showResult = dialogService.Show(volumesVM);
                if (showResult == true)
                {
                    // If synchronization fails, the method returns before the selection is stored
                    // or BackupEmplacement is raised.
                    if (!_modelSelector.SynchronizeConfiguration())
                    {
                        return;
                    }
                    // ToList passes the selections to the save set as a separate list rather than
                    // as the view model's live enumeration.
                    _remotingSaveSet.SetBackupSelection(_volumesVM.Selections.ToList());
                    _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                                                                   {
                                                                       ReportId = String.Empty,
                                                                       EventType = ApplicationEventType.SelectionSave,
                                                                       Timestamp = DateTime.Now,
                                                                       SaveSetName = SaveSetName,
                                                                       SaveSetId = SaveSetId,
                                                                       Severity = ApplicationEventSeverity.Info,
                                                                       Message = String.Empty
                                                                   });
                    _modelSelector.RemotingClientInstance.SaveConfiguration();

                }
            }
            // Raised on the default path and after a cancelled or successful volumes dialog, but
            // not after a failed synchronization.
            OnPropertyChanged("BackupEmplacement");
        }

        void RenameSaveSet()
        {
            PromptNewSavesetName promptNewSaveset = new PromptNewSavesetName(_modelSelector, SaveSetName);
            try
            {
                bool? dialogResult = GetService<IDialogService>().Show(promptNewSaveset);
                // Nothing happens unless the dialog is accepted and the name differs under
                // current-culture comparison, so re-entering the same name is a no-op.
                if (dialogResult == true && String.Compare(SaveSetName, promptNewSaveset.SaveSetName, StringComparison.CurrentCulture) != 0)
                {
                    if (!_modelSelector.SynchronizeConfiguration())
                    {
                        return;
                    }
                    _modelSelector.RemotingClientInstance.RenameSaveSet(SaveSetId, promptNewSaveset.SaveSetName);
                    // The event and the user action are recorded before SaveSetName is updated, so
                    // both still hold the old name. The new name goes in Message and
                    // NewSaveSetName.
                    _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                                                                   {
                                                                       ReportId = String.Empty,
                                                                       EventType = ApplicationEventType.RenameSaveSet,
                                                                       Timestamp = DateTime.Now,
                                                                       SaveSetName = SaveSetName,
                                                                       SaveSetId = SaveSetId,
                                                                       Severity = ApplicationEventSeverity.Info,
                                                                       Message = promptNewSaveset.SaveSetName
                                                                   });
                    UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.RenameSaveSet,
                                                       new
                                                       {
                                                           OldSaveSetName = SaveSetName,
                                                           NewSaveSetName = promptNewSaveset.SaveSetName
                                                       });
                    // The local name changes only after RenameSaveSet succeeds. If any call above
                    // throws, the old name stays shown.
                    SaveSetName = promptNewSaveset.SaveSetName;
                    _modelSelector.RemotingClientInstance.SaveConfiguration();
                }
            }
            catch (NotUniqueException)
            {
                // NotUniqueException reports the name the user tried. Any other failure in the
                // sequence, including synchronization or persistence, falls through to the generic
                // error dialog.
                GetService<IDialogService>().ShowMessage(String.Format(Strings.create_saveset_already_exist, promptNewSaveset.SaveSetName), Strings.rename_saveset_error_title, MessageBoxButton.OK, GarroTia.Common.Service.MessageType.Error);
            }
            catch (Exception e)
            {
                GetService<IDialogService>().ShowError(e);
            }
        }
    }
}
