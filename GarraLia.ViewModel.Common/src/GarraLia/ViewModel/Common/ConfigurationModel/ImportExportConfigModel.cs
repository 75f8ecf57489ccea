/*
 * Builds the save-set selection dialog used for configuration import or export.
 * PromptImportExportConfigBase wraps each default-type save set in a ToImportExportSaveSet row.
 * Each row raises SelectionChanged when its checkbox changes, and the dialog then recomputes the
 * tri-state select-all value and forces configuration transfer on while any selected row carries
 * custom applications. Export mode is inferred from a null list of existing save sets. On OK,
 * closing is refused when neither the configuration nor any save set is chosen; otherwise the row
 * handlers are detached.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
	public class ToImportExportSaveSet : ViewModelBase
	{
		public SaveSetElement SaveSet { get; set; }
		public bool IsExistSaveSet { get; set; }
		public bool IsExport { get; set; }

        private bool _importExportSaveSet;

		public bool HasCustomApplication { get; set; }

		public SaveSetStorageType StorageType
		{
			get { return SaveSet.StorageType; }
		}

		public bool IsDisconnectable { get; set; }

		public SynchronizationState SynchronizationState { get; set; }

        public event PromptImportExportConfigBase.SelectionChangedEventHandler SelectionChanged;

		public bool ImportExportSaveSet
		{
			get { return _importExportSaveSet; }
			set
			{
				// SelectionChanged fires only when the value actually changes.
				if (SetProperty(ref _importExportSaveSet, value, "ImportExportSaveSet"))
				{
					SelectionChanged?.Invoke(this);
				}
			}
		}

		public bool Synchronized { get; set; }
	}

	public class PromptImportExportConfigBase : ViewModelBase, IDialogViewModel
	{
        public delegate void SelectionChangedEventHandler(object sender);

		private readonly bool _isExport;

		private IList<ToImportExportSaveSet> _toImportExportSaveSets;
		private bool? _selectAllSaveSets;
		private bool _importExportConfig;
		private bool _enableImportExportConfig;
		private bool _isExistingSameCustomApplicationName;
		private GarroTiaCommandDelegate _checkAllSaveSetsCommand;

		public IList<ToImportExportSaveSet> ToImportExportSaveSets
		{
			get { return _toImportExportSaveSets; }
			set { SetProperty(ref _toImportExportSaveSets, value, "ToImportExportSaveSets"); }
		}

		public bool? SelectAllSaveSets
		{
			get { return _selectAllSaveSets; }
			set { SetProperty(ref _selectAllSaveSets, value, "SelectAllSaveSets"); }
		}

		public bool HasCustomApplications
		{
			// Computed on demand; CheckSaveSetSelectionChanged raises its change notification.
			get { return ToImportExportSaveSets.Any(s => s.ImportExportSaveSet && s.HasCustomApplication); }
		}

		public bool IsAutoConfigure { get; set; }

		public ICommand CheckAllSaveSetsCommand
		{
			get
			{
				if (_checkAllSaveSetsCommand == null)
				{
					_checkAllSaveSetsCommand = new GarroTiaCommandDelegate();
					// Each row's handler is detached while it is set, so the summary is recomputed
					// once at the end rather than once per row. An indeterminate SelectAllSaveSets
					// counts as clearing every row.
					_checkAllSaveSetsCommand.ExecuteTargets += delegate
                            {
                                foreach (ToImportExportSaveSet saveSet in ToImportExportSaveSets)
                                {
                                    saveSet.SelectionChanged -= CheckSaveSetSelectionChanged;
                                    saveSet.ImportExportSaveSet = SelectAllSaveSets ?? false;
                                    saveSet.SelectionChanged += CheckSaveSetSelectionChanged;
                                }
                                CheckSaveSetSelectionChanged(null);
                            };
				}
				return _checkAllSaveSetsCommand;
			}
		}

		public bool ImportExportConfig
		{
			get { return _importExportConfig; }
			set { SetProperty(ref _importExportConfig, value, "ImportExportConfig"); }
		}

		public bool EnableImportExportConfig
		{
			get { return _enableImportExportConfig; }
			set { SetProperty(ref _enableImportExportConfig, value, "EnableImportExportConfig"); }
		}

		private bool HasCustomApplication(IRemotingClient remotingClient, long saveSetId)
		{
			// Used on export: true if any CustomApplication selection item of the save set
			// resolves to an application on the client; false when no save set has that id.
			IRemotingSaveSet saveSet = remotingClient.SaveSets.FirstOrDefault(s => s.SaveSetID == saveSetId);

			if (saveSet != null)
			{
				saveSet.ResetSelectionManager(true);

				foreach (ISelectionItem settingsItem in saveSet.GetSelectionItems())
				{
					if ((settingsItem.Type == FileAttributeType.CustomApplication)
						&& (remotingClient.GetCustomApplication(settingsItem.ItemPath) != null))
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool IsExistingSameCustomApplicationName
		{
			get { return _isExistingSameCustomApplicationName; }
			set { SetProperty(ref _isExistingSameCustomApplicationName, value, "IsExistingSameCustomApplicationName"); }
		}

		public PromptImportExportConfigBase(IRemotingClient remotingClient, IList<SaveSetElement> toDoSaveSets,
			IList<SaveSetElement> existingSaveSets = null, bool enableImportExportConfig = true, IList<ImportCustomApplication> toDoCustomApplications = null, IList<string> existingCustomApplications = null)
		{
			// A null existing list means export; import callers pass the save sets already
			// present.
			_isExport = (existingSaveSets == null);

			var buttonOk = new DialogButton { DialogResult = true, IsDefault = true, Text = _isExport ? Strings.export : Strings.import };
			var buttonCancel = new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel };
			Buttons = new[] { buttonOk, buttonCancel };

			ToImportExportSaveSets = new List<ToImportExportSaveSet>();
			foreach (SaveSetElement saveSetElement in toDoSaveSets.Where(s => s.SaveSetType == SaveSetType.DEFAULT))
			{
				// On import, a save set counts as existing when its name matches one already
				// present, ignoring case.
				SaveSetElement saveSet = (existingSaveSets != null) ? existingSaveSets.FirstOrDefault(saveset => saveset.Name.Equals(saveSetElement.Name, System.StringComparison.InvariantCultureIgnoreCase)) : null;
				// New save sets start selected and existing ones unselected. An unmatched save set
				// counts as synchronized; a matched one counts only when it is IN_SYNC.
				var toImportExportSaveSet = new ToImportExportSaveSet
				{
					SaveSet = saveSetElement,
					IsExport = _isExport,
					IsExistSaveSet = saveSet != null,
					ImportExportSaveSet = saveSet == null,
					Synchronized = (saveSet == null) || remotingClient.GetSynchronizationState(saveSet.Id) == SynchronizationState.IN_SYNC,
					HasCustomApplication = _isExport ? HasCustomApplication(remotingClient, saveSetElement.Id) : (toDoCustomApplications != null && toDoCustomApplications.Any(app => app.SaveSets.Contains(saveSetElement.Id))),
				};

				// Recomputed on every pass with the same result; Intersect compares names with the
				// default case-sensitive string comparison.
				if ((toDoCustomApplications != null) && (existingCustomApplications != null))
				{
					IsExistingSameCustomApplicationName = toDoCustomApplications.Select(app => app.Name).Intersect(existingCustomApplications).Any();
				}

				// Subscribed after the initializer has set the checkbox, so building the row
				// raises no event.
				toImportExportSaveSet.SelectionChanged += CheckSaveSetSelectionChanged;


				// On import, rows for existing save sets that are not in sync are left out of the
				// list.
				if (_isExport || toImportExportSaveSet.Synchronized)
				{
					ToImportExportSaveSets.Add(toImportExportSaveSet);
				}
			}
			// Sets the initial tri-state and custom-application flag from the preselected rows.
			CheckSaveSetSelectionChanged(null);
			ImportExportConfig = EnableImportExportConfig = enableImportExportConfig;
		}

		private void CheckSaveSetSelectionChanged(object sender)
		{
			// Null shows a mixed selection: two of three selected stays null. An empty list
			// satisfies both checks below and ends as false.
			SelectAllSaveSets = null;

			if (ToImportExportSaveSets.All(saveSet => saveSet.ImportExportSaveSet))
			{
				SelectAllSaveSets = true;
			}

			if (ToImportExportSaveSets.All(saveSet => !saveSet.ImportExportSaveSet))
			{
				SelectAllSaveSets = false;
			}

			// This only turns configuration transfer on; clearing the rows never turns it off.
			if (HasCustomApplications)
			{
				ImportExportConfig = true;
			}

			OnPropertyChanged("HasCustomApplications");
		}

		public string DialogSubTitle
		{
			get { return _isExport ? Strings.ConfigExportSubtitle : Strings.ConfigImportSubtitle; }
		}

		public string DialogTitle
		{
			get { return _isExport ? Strings.export_config_title : Strings.import_config_title; }
		}

		public IEnumerable<object> Buttons { get; }

		public void OnShow()
		{
		}

		public void OnClose(bool? result)
		{
		}

		public void OnClosing(CancelEventArgs e, bool? result)
		{
			// OK with no configuration and no selected save set keeps the dialog open, and the
			// handlers stay attached for further edits.
			if (result == true)
			{
				if (!ImportExportConfig)
				{
					if (ToImportExportSaveSets.All(saveSet => !saveSet.ImportExportSaveSet))
					{
						e.Cancel = true;
						return;
					}
				}
			}
			foreach (ToImportExportSaveSet saveSet in ToImportExportSaveSets)
			{
				saveSet.SelectionChanged -= CheckSaveSetSelectionChanged;
			}
		}

		public event System.EventHandler<CloseRequestedEventArgs> CloseRequested;

		protected virtual void OnCloseRequested(bool? dialogResult)
		{
			CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
		}
	}
}
