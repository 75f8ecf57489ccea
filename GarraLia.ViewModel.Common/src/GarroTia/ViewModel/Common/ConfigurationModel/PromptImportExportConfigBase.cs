/*
 * Dialog model for choosing which file save sets to import or export, and whether the
 * configuration goes with them. The constructor picks the mode from whether existingSaveSets is
 * null and builds one ToImportExportSaveSet row per file save set. Each row's SelectionChanged is
 * wired to CheckSaveSetSelectionChanged, which recomputes the three-state select-all value and
 * turns ImportExportConfig on when a selected set has custom applications. CheckAllSaveSetsCommand
 * copies the select-all value to every row. OnClosing refuses a confirm that would transfer
 * nothing, and on any close that goes ahead it unhooks the rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
    /// <summary>
    /// One selectable row in the dialog, wrapping a SaveSetElement with its flags for existence,
    /// synchronization and custom applications.
    /// </summary>
    public class ToImportExportSaveSet : ViewModelBase
    {
        public event PromptImportExportConfigBase.SelectionChangedEventHandler SelectionChanged;

        private bool _importExportSaveSet;

        public bool ImportExportSaveSet
        {
            get { return _importExportSaveSet; }
            // SelectionChanged fires only when SetProperty returns true, and only if a handler is
            // attached.
            set { if (SetProperty(ref _importExportSaveSet, value, "ImportExportSaveSet")) { if (null != SelectionChanged) SelectionChanged(this); } }
        }

        public SaveSetElement SaveSet { get; set; }
        public bool IsExistSaveSet { get; set; }
        public bool IsExport { get; set; }
        public bool HasCustomApplication { get; set; }
        /// <summary>
        /// Reads through SaveSet, so SaveSet must be set before this is read.
        /// </summary>
        public SaveSetStorageType StorageType { get { return this.SaveSet.StorageType; } }
        public bool IsDisconnectable { get; set; }
        public SynchronizationState SynchronizationState { get; set; }
        public bool Synchronized { get; set; }
    }

    public class PromptImportExportConfigBase : ViewModelBase, IDialogViewModel
    {
        public delegate void SelectionChangedEventHandler(object sender);

        private IList<ToImportExportSaveSet> _toImportExportSaveSets;
        /// <summary>
        /// Three-state select-all: true when every row is selected, false when none is, null for a
        /// mix.
        /// </summary>
        private bool? _selectAllSaveSets;
        private bool _importExportConfig;
        private Boolean _enableImportExportConfig;
        private readonly bool _isExport;
        private GarroTiaCommandDelegate _checkAllSaveSetsCommand;

        public IList<ToImportExportSaveSet> ToImportExportSaveSets
        {
            get { return _toImportExportSaveSets; }
            set
            {
                SetProperty(ref _toImportExportSaveSets, value, "ToImportExportSaveSets");
            }
        }

        public bool? SelectAllSaveSets
        {
            get { return _selectAllSaveSets; }
            set
            {
                SetProperty(ref _selectAllSaveSets, value, "SelectAllSaveSets");
            }
        }

        public Boolean HasCustomApplications
        {
            get
            {
                // Has no setter, so CheckSaveSetSelectionChanged raises its change by hand after
                // each selection change.
                return ToImportExportSaveSets.Any(s => s.ImportExportSaveSet && s.HasCustomApplication);
            }
        }

        public bool IsAutoConfigure { get; set; }

        public ICommand CheckAllSaveSetsCommand
        {
            get
            {
                // The command is built once, through an immediately invoked lambda. While it sets
                // a row, that row's handler is detached so the recomputation does not run once per
                // row; the single call at the end does it once. A null SelectAllSaveSets counts as
                // false.
                return _checkAllSaveSetsCommand ?? (_checkAllSaveSetsCommand = ((Func<GarroTiaCommandDelegate>)(() =>
                {
                    var command = new GarroTiaCommandDelegate();
                    command.ExecuteTargets += () =>
                    {
                        foreach (var saveSet in ToImportExportSaveSets)
                        {
                            saveSet.SelectionChanged -= CheckSaveSetSelectionChanged;
                            saveSet.ImportExportSaveSet = SelectAllSaveSets ?? false;
                            saveSet.SelectionChanged += CheckSaveSetSelectionChanged;

                        }
                        CheckSaveSetSelectionChanged(null);
                    };
                    return command;

                }))());
            }
        }
        public bool ImportExportConfig
        {
            get { return _importExportConfig; }
            set
            {
                SetProperty(ref _importExportConfig, value, "ImportExportConfig");
            }
        }
        public Boolean EnableImportExportConfig
        {
            get
            {
                return _enableImportExportConfig;
            }
            set
            {
                SetProperty(ref _enableImportExportConfig, value, "EnableImportExportConfig");
            }
        }

        /// <summary>
        /// Finds the remote save set by Id and resets its selection manager. It returns true at the
        /// first directory item whose path has a custom application, and false if the save set is
        /// not found or no directory qualifies. Items of other types are ignored.
        /// </summary>
        private Boolean HasCustomApplication(IRemotingClient remotingClient, Int64 saveSetId)
        {
            var savesetInterface = remotingClient.SaveSets.FirstOrDefault(s => s.SaveSetId == saveSetId);
            if (null != savesetInterface)
            {
                savesetInterface.ResetSelectionManager(true);
                foreach (var item in savesetInterface.GetSelectionItems())
                {
                    switch (item.Type)
                    {
                        case FileAttributeType.Directory:
                            if (null != remotingClient.GetCustomApplication(item.ItemPath))
                                return true;
                            break;
                    }
                }
            }
            return false;
        }

        public PromptImportExportConfigBase(IRemotingClient remotingClient, IList<SaveSetElement> toDoSaveSets, IList<SaveSetElement> existingSaveSets = null, Boolean enableImportExportConfig = true)
        {
            // if existingSaveSets is null then export savesets otherwise import savesets
            _isExport = (null == existingSaveSets);

            var importButton = new DialogButton
            {
                DialogResult = true,
                IsDefault = true,
                Text = _isExport ? Localization.Strings.export : Localization.Strings.import
            };

            var cancelButton = new DialogButton
            {
                DialogResult = false,
                IsCancel = true,
                Text = Localization.Strings.messageBox_cancel
            };
            Buttons = new[] { importButton, cancelButton };

            ToImportExportSaveSets = new List<ToImportExportSaveSet>();

            // Only file save sets get rows.
            foreach (var saveSetElement in toDoSaveSets.Where(s => s.SaveSetType == SaveSetType.FileSaveSet))
            {
                // Import matches against existing save sets by name, case-insensitively. In export
                // mode there is nothing to match, so the value is null.
                var existingSaveSet = existingSaveSets != null ? existingSaveSets.FirstOrDefault(saveset => saveset.Name.Equals(saveSetElement.Name, StringComparison.InvariantCultureIgnoreCase)) : null;
                var saveSetView = new ToImportExportSaveSet
                {
                    SaveSet = saveSetElement,
                    IsExport = _isExport,
                    IsExistSaveSet = existingSaveSet != null,

                    ImportExportSaveSet = existingSaveSet == null, // select save set only for adding 
                    Synchronized = existingSaveSet == null || remotingClient.GetSynchronizationState(existingSaveSet.Id) == SynchronizationState.Synchronized,

                    HasCustomApplication = HasCustomApplication(remotingClient, saveSetElement.Id)
                };
                // Rows are set through the initializer before this handler is attached, so no
                // selection event fires while the row is being built.
                saveSetView.SelectionChanged += CheckSaveSetSelectionChanged;

                // In import mode, rows for existing save sets that are not synchronized are left
                // out; export keeps every row.
                if (_isExport || saveSetView.Synchronized)
                    ToImportExportSaveSets.Add(saveSetView);
            }
            // Computes the initial select-all state once all rows exist.
            CheckSaveSetSelectionChanged(null);

            // This runs after CheckSaveSetSelectionChanged, so the parameter overwrites any
            // ImportExportConfig value set there.
            ImportExportConfig = EnableImportExportConfig = enableImportExportConfig;
        }

        private void CheckSaveSetSelectionChanged(object sender)
        {
            // Starts at null. With an empty list both All checks are true, and the second one
            // wins, so the result is false. ImportExportConfig is only ever set to true here,
            // never cleared.
            SelectAllSaveSets = null;
            if (ToImportExportSaveSets.All(saveSet => saveSet.ImportExportSaveSet))
                SelectAllSaveSets = true;
            if (ToImportExportSaveSets.All(saveSet => !saveSet.ImportExportSaveSet))
                SelectAllSaveSets = false;

            if (HasCustomApplications)
            {
                ImportExportConfig = true;
            }

            OnPropertyChanged("HasCustomApplications");
        }

        public string DialogSubTitle
        {
            get
            {
                return (_isExport ? Localization.Strings.ConfigExportSubtitle : Localization.Strings.ConfigImportSubtitle);
            }
        }

        public string DialogTitle
        {
            get
            {
                return _isExport ? Localization.Strings.export_config_title : Localization.Strings.import_config_title;
            }
        }

        public IEnumerable<object> Buttons { get; private set; }

        #region IDialogViewModel implementation

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
            // A confirm with the configuration unchecked and no save set selected would transfer
            // nothing, so the close is cancelled and the handlers stay attached for further
            // editing.
            if (result == true && !this.ImportExportConfig)
            {
                if (this.ToImportExportSaveSets.All(saveSet => !saveSet.ImportExportSaveSet))
                {
                    e.Cancel = true;
                    return;
                }
            }
            // On any close that goes ahead, every row's handler is detached.
            foreach (var saveSet in ToImportExportSaveSets)
            {
                saveSet.SelectionChanged -= CheckSaveSetSelectionChanged;
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// Raises CloseRequested with the given dialog result, if anything is subscribed.
        /// </summary>
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            ((Action<object, CloseRequestedEventArgs>)((sender, e) =>
            {
                if (null != CloseRequested)
                    CloseRequested(sender, e);
            }))(this, new CloseRequestedEventArgs(dialogResult));
        }
        #endregion IDialogViewModel implementation
    }
}
