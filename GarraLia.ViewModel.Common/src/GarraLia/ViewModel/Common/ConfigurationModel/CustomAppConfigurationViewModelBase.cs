/*
 * Edits the list of custom applications held by the remoting client. The list is loaded into an
 * observable collection and changed locally through four commands. Only ApplyChanges sends it
 * back, as a whole. Add and modify open a RemoteSqlServerItemViewModel or
 * VMwareHypervisorItemViewModel dialog through the dialog service and take the result from
 * GetCustomApp. Delete first asks the save-set manager whether any save set still selects the
 * application. Each accepted change sets Dirty, which IsDirty reports; ApplyChanges and
 * CancelChanges both clear it, the latter after reloading from the client.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ViewModel.Common.ConfigurationModel.CustomApplications;
using IDialogService = GarraLia.Common.Service.IDialogService;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
    public class CustomAppConfigurationViewModelBase : ConfigurationViewModelBase, IDialogViewModel
    {
        private CustomApplication _selectedCustomApplication;
        /// <summary>
        /// Set by each accepted add, modify or delete and cleared by the constructor, ApplyChanges
        /// and CancelChanges; it is a flag, not a comparison of the list with what the client
        /// holds.
        /// </summary>
        private bool _dirty;

        /// <summary>
        /// SetOriginalValues is sealed, so this constructor call never reaches an override in a
        /// further-derived class whose own constructor has not run yet.
        /// </summary>
        public CustomAppConfigurationViewModelBase(IViewModelSelector modelselector) : base(modelselector)
        {
            SetOriginalValues();
            Dirty = false;
        }

        #region Properties

        /// <summary>
        /// SetOriginalValues reloads this instance in place, so bindings keep seeing the same
        /// collection after a cancel.
        /// </summary>
        public ObservableCollection<CustomApplication> CustomApplicationsList { get; set; }

        public CustomApplication SelectedCustomApplication
        {
            get { return _selectedCustomApplication; }

            set { SetProperty(ref _selectedCustomApplication, value, "SelectedCustomApplication"); }
        }

        public override bool IsDirty => Dirty;

        public bool Dirty
        {
            get { return _dirty; }
            set { SetProperty(ref _dirty, value, "Dirty"); }
        }
        #endregion properties
        #region Overrides

        /// <summary>
        /// Discards local edits by reloading from the client into the same collection instance.
        /// </summary>
        public override void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        public override void ApplyChanges()
        {
            // Sends a List copy of the full current list, replacing what the client holds; the
            // call comes before Dirty is cleared, so if it throws the page stays dirty.
            _modelSelector.RemotingClientInstance.SetCustomApplications(CustomApplicationsList.ToList());
            Dirty = false;
        }
        #endregion overrides
        protected sealed override void SetOriginalValues()
        {
            // Null only on the constructor's first call; after that the existing instance is
            // emptied and refilled.
            if (CustomApplicationsList == null)
                CustomApplicationsList = new ObservableCollection<CustomApplication>();
            else
                CustomApplicationsList.Clear();
            CustomApplicationsList.AddRange(_modelSelector.RemotingClientInstance.GetCustomApplications());
        }

        #region IDialogViewModel Members

        public string DialogTitle { get; }

        public IEnumerable<object> Buttons { get; }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
        }

        #endregion

        #region IDialogHost Members

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #endregion

        #region Commands

        public System.Windows.Input.ICommand AddCustomAppCommand
        {
            get
            {
                // Each command is created once, on first read, and cached in its field, so
                // bindings always get the same instance.
                if (_addCustomAppCommand == null)
                {
                    _addCustomAppCommand = new GarroTiaCommandDelegate();
                    _addCustomAppCommand.ExecuteTargets += AddCustomApp;
                }
                return _addCustomAppCommand;
            }
        }

        public System.Windows.Input.ICommand AddCustomAppVSphereCommand
        {
            get
            {
                if (_addCustomAppVSphereCommand == null)
                {
                    _addCustomAppVSphereCommand = new GarroTiaCommandDelegate();
                    _addCustomAppVSphereCommand.ExecuteTargets += AddVSphereCustomApp;
                }
                return _addCustomAppVSphereCommand;
            }
        }

        public System.Windows.Input.ICommand ModifyCustomAppCommand
        {
            get
            {
                if (_modifyCustomAppCommand == null)
                {
                    _modifyCustomAppCommand = new GarroTiaCommandDelegate();
                    _modifyCustomAppCommand.ExecuteTargets += ModifyCustomApp;
                    // Modify and delete report CanExecute only while an application is selected.
                    _modifyCustomAppCommand.CanExecuteTargets += () => SelectedCustomApplication != null;
                }
                return _modifyCustomAppCommand;
            }
        }

        public System.Windows.Input.ICommand DeleteCustomAppCommand
        {
            get
            {
                if (_deleteCustomAppCommand == null)
                {
                    _deleteCustomAppCommand = new GarroTiaCommandDelegate();
                    _deleteCustomAppCommand.ExecuteTargets += DeleteCustomApp;
                    _deleteCustomAppCommand.CanExecuteTargets += () => SelectedCustomApplication != null;
                }
                return _deleteCustomAppCommand;
            }
        }
        #endregion commands
        #region private fields

        private GarroTiaCommandDelegate _addCustomAppCommand;
        private GarroTiaCommandDelegate _addCustomAppVSphereCommand;
        private GarroTiaCommandDelegate _modifyCustomAppCommand;
        private GarroTiaCommandDelegate _deleteCustomAppCommand;

        #endregion privatefields
        private void DeleteCustomApp()
        {
            // Repeats the CanExecute check, so an Execute call with no selection does nothing.
            if (SelectedCustomApplication == null) return;

            var dialogService = GetService<IDialogService>();
            // Collects the names of save sets that still back up this application. A selection
            // item counts when it is a custom-application item whose path id matches the selected
            // Id, or when its path is the whole "Custom Applications" node, so such a save set
            // blocks deleting any custom application.
            var saveSetsWithCustomApp = _modelSelector.RemotingClientInstance.SaveSetServerManager.GetSaveSetList()
                .Where(saveSet => saveSet.GetBackupSelections().Any(selectionItem => selectionItem.Type == FileAttributeType.CustomApplicationAttribute && (CustomApplicationPathHelper.GetCustomApplicationId(selectionItem.ItemPath).PathEquals(SelectedCustomApplication.Id) || selectionItem.ItemPath.PathEquals("Custom Applications"))))
                .Select(saveSet => saveSet.SaveSetName).ToList();

            // Any match blocks the deletion; for save sets Daily and Weekly the error text
            // receives "Daily, Weekly".
            if (saveSetsWithCustomApp.Any())
            {
                dialogService.ShowMessage(string.Format(Strings.customAppDelete_error, string.Join(", ", saveSetsWithCustomApp)), Strings.group_application_custom, MessageBoxButton.OK, MessageType.Error);
                return;
            }

            if (dialogService.ShowMessage(Strings.customAppDelete_warning, Strings.group_application_custom, MessageBoxButton.YesNo, MessageType.Warning) == MessageBoxResult.Yes)
            {
                CustomApplicationsList.Remove(SelectedCustomApplication);
                // Refreshing the default view makes sorted or filtered views drop the removed
                // item. Clearing the selection afterwards changes what the modify and delete
                // CanExecute checks read.
                CollectionViewSource.GetDefaultView(CustomApplicationsList).Refresh();
                SelectedCustomApplication = null;
                Dirty = true;
            }
        }

        private void AddCustomApp()
        {
            // The dialog view model gets the current list. Only a true result, not false or null,
            // appends the item GetCustomApp returns.
            var customAppOptions = new RemoteSqlServerItemViewModel(_modelSelector, CustomApplicationsList);

            if (GetService<IDialogService>().Show(customAppOptions) == true)
            {
                CustomApplicationsList.Add(customAppOptions.GetCustomApp());
                CollectionViewSource.GetDefaultView(CustomApplicationsList).MoveCurrentTo(customAppOptions);
                Dirty = true;
            }
        }

        private void AddVSphereCustomApp()
        {
            var customAppOptions = new VMwareHypervisorItemViewModel(_modelSelector, CustomApplicationsList);

            if (GetService<IDialogService>().Show(customAppOptions) == true)
            {
                CustomApplicationsList.Add(customAppOptions.GetCustomApp());
                CollectionViewSource.GetDefaultView(CustomApplicationsList).MoveCurrentTo(customAppOptions);
                Dirty = true;
            }
        }

        private void ModifyCustomApp()
        {
            // The index is taken before the null check; IndexOf(null) returns -1 when the list
            // holds no null, and both cases return early.
            var pos = CustomApplicationsList.IndexOf(SelectedCustomApplication);
            if (SelectedCustomApplication == null || pos < 0) return;

            // Only these two types open an editor; any other type matches no case and nothing
            // happens.
            switch (SelectedCustomApplication.Type)
            {
                case GroupApplicationType.RemoteSqlServer:
                {
                    var customAppOptions = new RemoteSqlServerItemViewModel(_modelSelector, CustomApplicationsList);
                    // Init fills the dialog from the selected item. On true, the result replaces
                    // the item at its original index, so list order is kept and the collection
                    // raises a Replace change.
                    customAppOptions.Init(SelectedCustomApplication);

                    if (GetService<IDialogService>().Show(customAppOptions) == true)
                    {
                        CustomApplicationsList[pos] = customAppOptions.GetCustomApp();
                        Dirty = true;
                    }
                    break;
                }

                case GroupApplicationType.VMwareHypervisor:
                {
                    var customAppOptions = new VMwareHypervisorItemViewModel(_modelSelector, CustomApplicationsList);
                    customAppOptions.Init(SelectedCustomApplication);

                    if (GetService<IDialogService>().Show(customAppOptions) == true)
                    {
                        CustomApplicationsList[pos] = customAppOptions.GetCustomApp();
                        Dirty = true;
                    }
                    break;
                }
            }
        }
    }
}
