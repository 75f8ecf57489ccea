using System;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
    /// <summary>
    /// Base class for all the ViewModels in the Properties dialog
    /// </summary>
    public abstract class ConfigurationViewModelBase : ViewModelBase
    {
        protected readonly IViewModelSelector _modelSelector;

        public ConfigurationViewModelBase(IViewModelSelector modelselector)
        {
            _modelSelector = modelselector;
        }

        /// <summary>
        /// Get if the Each tooltip must show all the UIElements in correspondances
        /// </summary>
        public bool ShowAllButtons
        {
            // Read on each get with no change notification, so bindings do not update if the
            // edition changes later.
            get { return _modelSelector.IsProVersion; }
        }

        #region IsDropDown Property

        [NonSerialized]
        private bool _isDropDown;
        /// <summary>
        /// Test if the dropdow in a combobin in open
        /// </summary>
        public bool IsDropDown
        {
            get
            {
                return _isDropDown;
            }
            set
            {
                // Raises the notification only on a real change.
                if (_isDropDown != value)
                {
                    _isDropDown = value;
                    OnPropertyChanged("IsDropDown");
                }
            }
        }
        #endregion

        /// <summary>
        /// Synchronize all properties of the differnt objects that can be affected
        /// and save the configuration from the memory to the disc
        /// </summary>
        public virtual void ApplyChanges()
        {
            // If synchronization fails, the edits are discarded through CancelChanges and the
            // configuration is never written to disk.
            if (!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();
                return;
            }

            _modelSelector.RemotingClientInstance.SaveConfiguration();
        }

        /// <summary>
        /// Set the classs members orinial values to the base values, this allow to detect if the user make chnages in the GUI
        /// </summary>
        protected abstract void SetOriginalValues();

        /// <summary>
        /// Test if some members of the objects had been modified by the user
        /// </summary>
        public abstract bool IsDirty
        {
            get;
        }

        /// <summary>
        /// Save the modification 
        /// </summary>
        /// <returns>Return false if in call case of errors in the save process</returns>
        public virtual bool Save()
        {
            ApplyChanges();
            // Success is judged only by IsDirty after ApplyChanges, so IsDirty must compare
            // against original values refreshed once changes are applied; otherwise this returns
            // false even after a good save.
            return !IsDirty;
        }

        public override bool CanExit()
        {
            if (IsDirty) // Some of the data as changed
            {
                // Yes allows the exit only when saving succeeds, No discards the edits and allows
                // it, and any other answer keeps the dialog open.
                switch (this.GetService<IDialogService>().ShowMessage(Strings.configuration_canexitwarningmessage, Strings.configuration_exitcaption, MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.Yes:
                        // Applies changes and return saving result
                        return Save();
                    case MessageBoxResult.No:
                        // Cancel the changes to aviod prompt of the hte same nature
                        CancelChanges();
                        return true;
                    default:
                        // MessageBoxResult.Cancel
                        return false;
                }
            }
            else
                return base.CanExit();
        }

        private GarroTiaCommandDelegate _applyChanges;
        public ICommand ApplyChangesCommand
        {
            get
            {
                if (_applyChanges == null)
                {
                    // The command is built once on first access, so bindings always get the same
                    // instance and the handler is subscribed only once.
                    _applyChanges = new GarroTiaCommandDelegate(HistoryCommand.ApplyChanges.ToString());
                    _applyChanges.ExecuteTargets += ApplyChanges;
                }
                return _applyChanges;
            }
        }

        private GarroTiaCommandDelegate _cancelChanges;
        public ICommand CancelChangesCommand
        {
            get
            {
                if (_cancelChanges == null)
                {
                    _cancelChanges = new GarroTiaCommandDelegate(HistoryCommand.CancelChanges.ToString());
                    _cancelChanges.ExecuteTargets += CancelChanges;
                }
                return _cancelChanges;
            }
        }
    }
}
