using System;
using System.Collections.ObjectModel;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.ViewModel.Common.Data;

namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Home screen: the save sets with their share of the account's storage, the history of
    /// application events, the offline-restore state and the automatic update check.
    /// </summary>
    public abstract class DashboardViewModelBase : ViewModelBase
    {
        protected readonly IViewModelSelector _modelSelector;
        private long _maxStorageSpace;
        private ObservableCollection<ApplicationEventViewModel> _applicationEvents;
        private bool _isOfflineRestore;
        private string _restoreDrive;

        protected DashboardViewModelBase(IViewModelSelector modelSelector)
        {
            _modelSelector = modelSelector;
        }

        public SaveSets SaveSets => _modelSelector.SaveSetList;

        /// <summary>
        /// Storage space of the account, in bytes.
        /// </summary>
        public long MaxStorageSpace
        {
            get { return _maxStorageSpace; }
            set { SetProperty(ref _maxStorageSpace, value, "MaxStorageSpace"); }
        }

        public ObservableCollection<ApplicationEventViewModel> ApplicationEvents
        {
            get { return _applicationEvents; }
            set { SetProperty(ref _applicationEvents, value, "ApplicationEvents"); }
        }

        /// <summary>
        /// True while an offline restore from an attached drive is running.
        /// </summary>
        public bool IsOfflineRestore
        {
            get { return _isOfflineRestore; }
            set { SetProperty(ref _isOfflineRestore, value, "IsOfflineRestore"); }
        }

        /// <summary>
        /// Root of the attached offline-restore drive; empty when there is none.
        /// </summary>
        public string RestoreDrive
        {
            get { return _restoreDrive; }
            set { SetProperty(ref _restoreDrive, value, "RestoreDrive"); }
        }

        /// <summary>
        /// Sets each save set's share of MaxStorageSpace, in percent (0 when the account has no
        /// storage limit set).
        /// </summary>
        protected void RefreshStats()
        {
            var saveSets = SaveSets;
            if (saveSets == null)
            {
                return;
            }
            foreach (var saveSet in saveSets.ToList())
            {
                saveSet.SizePercentage = MaxStorageSpace > 0 ? saveSet.TotalSize * 100.0 / MaxStorageSpace : 0;
            }
        }

        /// <summary>
        /// All application events known to the service, newest first.
        /// </summary>
        protected ObservableCollection<ApplicationEventViewModel> GetEvents()
        {
            var events = _modelSelector.RemotingClientInstance.GetEvents(DateTime.MinValue);
            return new ObservableCollection<ApplicationEventViewModel>(
                events.OrderByDescending(e => e.Timestamp).Select(e => new ApplicationEventViewModel(_modelSelector, e)));
        }

        /// <summary>
        /// Builds the event filter list of the screen (its filter type belongs to the screen).
        /// </summary>
        protected abstract void RefreshEventFilters();

        /// <summary>
        /// Asks the service for an update and, when there is one, lets UpdateManager offer or
        /// install it as its level says; no message is shown when there is none or the server
        /// cannot be reached.
        /// </summary>
        public void CheckForUpdateAutomatic()
        {
            var updateManager = new UpdateManager(_modelSelector);
            string message;
            UpdateInfo updateInfo = updateManager.CheckForUpdate(out message);
            if (updateInfo == null || updateInfo.Level == UpdateLevel.NONE || updateInfo.Level == UpdateLevel.CONNECTION_ERROR)
            {
                return;
            }
            updateManager.Install(updateInfo, message);
        }
    }
}
