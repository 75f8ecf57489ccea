using GarraLia.Common.Service;
using GarraLia.Common.Utils.Collections;
using GarraLia.Common.Utils.Extensions;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace GarraLia.ViewModel.Common {
    /// <summary>
    /// Observable list of backup set view models, marshalled to the application dispatcher; it
    /// follows backup, restore and sync events from the remoting client until disposed.
    /// </summary>
    public class SaveSets : DispatcherObservableCollection<SaveSetViewModelBase>, IDisposable {
        private IViewModelSelector _modelSelector;

        public SaveSets()
            : base(Application.Current.Dispatcher) {
        }

        public SaveSets(IViewModelSelector modelSelector, bool bLoadSaveSets)
            : base(Application.Current.Dispatcher) {
            _modelSelector = modelSelector;
            // Load happens before the event handlers are attached, so progress or end events
            // raised during loading are not handled here.
            if (bLoadSaveSets) {
                LoadSaveSets();
            }

            _modelSelector.RemotingClientRealInstance.onUIBackupEnded += this.RemotingClient_onUIBackupEnded;
            _modelSelector.RemotingClientRealInstance.onUIBackupProgress += RemotingClient_onProgress;
            _modelSelector.RemotingClientRealInstance.onUIRestoreEnded += RemotingClientInstance_onUIOperationEnded;
            _modelSelector.RemotingClientRealInstance.onUIRestoreProgress += RemotingClient_onProgress;
            _modelSelector.RemotingClientRealInstance.onUISyncEnded += RemotingClientInstance_onUIOperationEnded;
            _modelSelector.RemotingClientRealInstance.onUISyncProgress += RemotingClient_onProgress;
        }

        private void LoadSaveSets() {
            foreach (var saveSetViewModel in _modelSelector.RemotingClientInstance.GetSaveSets(true)
                                                            .Select(saveset => this._modelSelector.CreateSaveSetViewModel(saveset.Id, saveset.Name)).OrderBy(s => s.BackupOrder)) {
                saveSetViewModel.Refresh();
                saveSetViewModel.LogarroTias();
                AddToList(saveSetViewModel);
            }

            // When no set has an order yet (maximum is 0), numbers them 1, 2, 3… in current list
            // order; e.g. three sets with order 0 become 1, 2, 3.
            if (this.Count == 0)
                return;

            int incValue = 1;
            if (this.Max(s => s.BackupOrder) == 0) {
                foreach (var saveSet in this) {
                    saveSet.BackupOrder = incValue;
                    ++incValue;
                }
            }
        }

        private void RemotingClient_onUIBackupEnded(ProgressTransferArgs e) {
            // The arguments name the finished backup set and carry its new status.

            // Handlers may run on a remoting thread, so all list and view updates are done
            // synchronously on the UI dispatcher.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(
                delegate {
                    var saveSetViewModel = this.FirstOrDefault(s => s.SaveSetName == e.SaveSetName);
                    if (saveSetViewModel != null) {
                        saveSetViewModel.Refresh();
                    }

                    _modelSelector.DashBoardViewModel?.Refresh();

                    var defView = System.Windows.Data.CollectionViewSource.GetDefaultView(this);
                    // Selects the finished set in the default collection view; with no match, null
                    // is passed.
                    defView.MoveCurrentTo(saveSetViewModel);

                    //Update Status
                    if ((saveSetViewModel != null) && e.SaveSetStatus.HasValue && (saveSetViewModel.Status != e.SaveSetStatus.Value) && (saveSetViewModel.LastBackupInfo.Succeeded)) {
                        saveSetViewModel.Status = e.SaveSetStatus.Value;
                        this._modelSelector.RemotingClientInstance.InitBackupStatusTimer(true);
                    }

                    return null;
                }), null);
        }

        private void RemotingClientInstance_onUIOperationEnded(ProgressTransferArgs e) {

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(
                delegate {
                    this.FirstOrDefault(s => s.SaveSetName == e.SaveSetName)?.Refresh();
                    _modelSelector.DashBoardViewModel?.Refresh();
                    return null;
                }), null);
        }

        private void RemotingClient_onProgress(ProgressTransferArgs e) {
            this.onProgress(e.SaveSetName ?? string.Empty, e);
        }

        private void onProgress(string saveSetName, ProgressTransferArgs progressArgs) {
            // Progress is ignored while a transfer view is already shown, and finished or
            // non-transfer arguments never open one.
            if (!_modelSelector.TransferInProgress) {
                if ((progressArgs != null) && (!progressArgs.Finished)) {
                    Application.Current.Dispatcher.InvokeIfNeeded(() => {
                        // The language setting is reapplied on the UI thread before the
                        // transfer view is built so its strings use the current setting.
                        LanguageHelper.SetLanguage(_modelSelector.RemotingClientInstance.GetLocalConfigurationKeyValue<string>("Language", null));

                        ShowProgression(saveSetName, progressArgs);
                    });
                }
            }
        }

        private void ShowProgression(string saveSetName, ProgressTransferArgs progressArgs) {
            var progressionViewModel = GetProgressionViewModel(saveSetName, progressArgs);
            _modelSelector.ShowTransfer(progressionViewModel);
        }

        private ProgressionViewModel GetProgressionViewModel(string saveSetName, ProgressTransferArgs progressArgs) {
            IRemotingServerApplicationPref serverApplicationPref = this._modelSelector.RemotingClientInstance.ServerApplicationPref;
            ProgressionViewModel progressionViewModel = new ProgressionViewModel(this._modelSelector, saveSetName, progressArgs.Operation, progressArgs.PhaseName);
            // In foreground mode the main application window is hidden while the transfer runs.
            if (serverApplicationPref.ExecuteBackupInForeground) {
                _modelSelector.ShowApp(false);
            }
            progressionViewModel.CurrentStep = progressArgs.CurrentStep;
            return progressionViewModel;
        }

        public SaveSetViewModelBase AddSaveSet(string saveSetName, bool isBackupOffline, SaveSetStorageType storageType, string storagepath, SaveSetType saveSetType) {
            // Stays -1 if no set returned by the server matches the trimmed name, and the view
            // model is then created with that id.
            long SaveSetId = -1;

            _modelSelector.RemotingClientInstance.CreateSaveSetForComputer(saveSetName, isBackupOffline, storageType, storagepath, saveSetType);

            // Names are compared after trimming both sides; only the first match is used.
            foreach (var saveset in _modelSelector.RemotingClientInstance.GetSaveSets(true).Where(saveset => saveset.Name.Trim() == saveSetName.Trim())) {
                SaveSetId = saveset.Id;
                break;
            }

            var saveSetViewModel = _modelSelector.CreateSaveSetViewModel(SaveSetId, saveSetName);
            saveSetViewModel.Refresh();
            AddToList(saveSetViewModel);

            return saveSetViewModel;
        }

        protected virtual void AddToList(SaveSetViewModelBase saveSetViewModel) {
            // A set with this reserved name is never shown in the list.
            if (saveSetViewModel.SaveSetName != "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}") {
                // Add runs on the dispatcher thread, synchronously, so the collection is only
                // changed there.
                if (Application.Current.Dispatcher.CheckAccess()) {
                    this.Add(saveSetViewModel);
                } else {
                    Application.Current.Dispatcher.Invoke(new Action(() => { this.Add(saveSetViewModel); }));
                }

            }
        }

        /// <summary>
        /// Updates only sets already in the list; server sets without a view model are skipped.
        /// </summary>
        public void UpdateSaveSetsStatus(bool refreshStatus) {
            if (refreshStatus) {
                _modelSelector.RemotingClientInstance.RefreshSaveSetStatus();
            }

            foreach (var saveSetElement in this._modelSelector.RemotingClientInstance.GetSaveSets(true)) {
                var saveSetViewModel = this.FirstOrDefault(s => s.SaveSetId == saveSetElement.Id);

                if (saveSetViewModel != null) {
                    saveSetViewModel.Status = saveSetElement.Status;
                }
            }
        }

        /// <summary>
        /// Ids with no matching view model are ignored.
        /// </summary>
        public void SuspendSaveSets(List<long> seveSetIds) {
            foreach (var saveSetVM in seveSetIds.Select(saveSetId => this.FirstOrDefault(s => s.SaveSetId == saveSetId)).Where(saveSetVM => saveSetVM != null)) {
                saveSetVM.Status = SaveSetStatus.Suspended;
            }
        }

        /// <summary>
        /// Detaches every handler attached in the constructor so the remoting client no longer
        /// holds this collection.
        /// </summary>
        public void Dispose() {
            _modelSelector.RemotingClientRealInstance.onUIBackupEnded -= this.RemotingClient_onUIBackupEnded;
            _modelSelector.RemotingClientRealInstance.onUIBackupProgress -= RemotingClient_onProgress;
            _modelSelector.RemotingClientRealInstance.onUIRestoreEnded -= RemotingClientInstance_onUIOperationEnded;
            _modelSelector.RemotingClientRealInstance.onUIRestoreProgress -= RemotingClient_onProgress;
            _modelSelector.RemotingClientRealInstance.onUISyncProgress -= RemotingClient_onProgress;
            _modelSelector.RemotingClientRealInstance.onUISyncEnded -= RemotingClientInstance_onUIOperationEnded;
        }
    }
}
