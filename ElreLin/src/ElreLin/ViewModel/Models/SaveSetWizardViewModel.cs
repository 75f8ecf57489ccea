using System.Linq;
using System.Windows.Input;
using GarraLia.Common.Utils.Collections;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ViewModel.Common;

namespace ElreLin.ViewModel.Models
{
    /// <summary>
    /// New save set wizard, shown as a page of the main window; its steps follow WizardStep. Next on
    /// the storage step creates the save set (name, storage type and folder, offline flag) with the
    /// files the caller preselected, e.g. from the shell extension; the schedule and options steps
    /// then work on that save set through its own commands, and Complete opens it. Going back is
    /// only possible before the save set exists.
    /// </summary>
    public class SaveSetWizardViewModel : ViewModelBase
    {
        private readonly IViewModelSelector _modelSelector;
        private readonly SaveSetType _saveSetType;
        private readonly RangeObservableCollection<ISelectionItem> _selections;
        private WizardStep _currentStep = WizardStep.SaveSetName;
        private string _saveSetName;
        private SaveSetStorageType _storageType = SaveSetStorageType.Online;
        private string _storagePath;
        private bool _isBackupOffline;
        private SaveSetViewModelBase _saveSet;
        private GarroTiaCommandDelegate _nextCommand;
        private GarroTiaCommandDelegate _previousCommand;

        public SaveSetWizardViewModel(IViewModelSelector modelSelector, SaveSetType saveSetType, RangeObservableCollection<ISelectionItem> selections)
        {
            _modelSelector = modelSelector;
            _saveSetType = saveSetType;
            _selections = selections;
        }

        public SaveSetType SaveSetType => _saveSetType;

        public WizardStep CurrentStep
        {
            get { return _currentStep; }
            private set { SetProperty(ref _currentStep, value, "CurrentStep"); }
        }

        public string SaveSetName
        {
            get { return _saveSetName; }
            set { SetProperty(ref _saveSetName, value, "SaveSetName"); }
        }

        public SaveSetStorageType StorageType
        {
            get { return _storageType; }
            set { SetProperty(ref _storageType, value, "StorageType"); }
        }

        /// <summary>
        /// Folder of a local storage; not used for an online one.
        /// </summary>
        public string StoragePath
        {
            get { return _storagePath; }
            set { SetProperty(ref _storagePath, value, "StoragePath"); }
        }

        public bool IsBackupOffline
        {
            get { return _isBackupOffline; }
            set { SetProperty(ref _isBackupOffline, value, "IsBackupOffline"); }
        }

        /// <summary>
        /// The created save set; null until the storage step is passed. The schedule and options
        /// steps bind to its ShowBackupPlanificationCommand and ShowOptionsCommand.
        /// </summary>
        public SaveSetViewModelBase SaveSet
        {
            get { return _saveSet; }
            private set { SetProperty(ref _saveSet, value, "SaveSet"); }
        }

        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new GarroTiaCommandDelegate();
                    _nextCommand.CanExecuteTargets += () => CurrentStep != WizardStep.Complete
                        && !string.IsNullOrWhiteSpace(SaveSetName)
                        && (CurrentStep != WizardStep.StorageType || StorageType != SaveSetStorageType.Local || !string.IsNullOrEmpty(StoragePath));
                    _nextCommand.ExecuteTargets += Next;
                }
                return _nextCommand;
            }
        }

        public ICommand PreviousCommand
        {
            get
            {
                if (_previousCommand == null)
                {
                    _previousCommand = new GarroTiaCommandDelegate();
                    _previousCommand.CanExecuteTargets += () => CurrentStep == WizardStep.StorageType;
                    _previousCommand.ExecuteTargets += () => CurrentStep = WizardStep.SaveSetName;
                }
                return _previousCommand;
            }
        }

        private void Next()
        {
            if (CurrentStep == WizardStep.StorageType)
            {
                SaveSet = _modelSelector.SaveSetList.AddSaveSet(SaveSetName, IsBackupOffline, StorageType,
                    StorageType == SaveSetStorageType.Local ? StoragePath : null, _saveSetType);
                if (_selections != null && _selections.Any())
                {
                    SaveSet.AddToSelection(_selections);
                }
            }

            CurrentStep = CurrentStep + 1;
            if (CurrentStep == WizardStep.Complete)
            {
                _modelSelector.ShowSaveSet(SaveSet);
            }
        }
    }
}
