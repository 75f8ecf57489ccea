/*
 * Keeps an editable copy of the remoting client's custom application list and writes the whole
 * list back in ApplyChanges. SetOriginalValues reloads the list from the client, both at
 * construction and in CancelChanges. Adding, modifying or deleting only changes the local
 * collection and sets Dirty. Adding and modifying open an SQL Server or VMware hypervisor item
 * dialog, and the resulting CustomApplication is used only when the dialog returns true. Commands
 * are created on first access and cached; modify and delete can run only while an application is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;
using GarroTia.ViewModel.Common.ConfigurationModel.CustomApplications;
using GarroTia.Localization;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
	public class CustomAppConfigurationViewModelBase : ConfigurationViewModelBase, IDialogViewModel
	{
		public CustomAppConfigurationViewModelBase(IViewModelSelector modelselector)
			: base(modelselector)
		{
			// Loading goes through SetOriginalValues, and Dirty is then cleared.
			SetOriginalValues();
			Dirty = false;
		}

		private ObservableCollection<CustomApplication> _customApplicationsList;

		public ObservableCollection<CustomApplication> CustomApplicationsList
		{
			get { return _customApplicationsList; }
			set { SetProperty(ref _customApplicationsList, value, () => CustomApplicationsList); }
		}

		#region Props

		private CustomApplication _selectedCustomApplication;

		public CustomApplication SelectedCustomApplication
		{
			get { return _selectedCustomApplication; }
			set { SetProperty(ref _selectedCustomApplication, value, () => SelectedCustomApplication); }
		}

		#endregion

		public override bool IsDirty { get { return Dirty; } }

		private bool _dirty;

		public bool Dirty
		{
			get { return _dirty; }
			set { SetProperty(ref _dirty, value, () => Dirty); }
		}

		public override void CancelChanges()
		{
			SetOriginalValues();
			Dirty = false;
		}

		public override void ApplyChanges()
		{
			// The client gets a copy of the whole local list, which replaces its custom
			// applications; Dirty is cleared only after the call returns.
			_modelSelector.RemotingClientInstance.SetCustomApplications(CustomApplicationsList.ToList());
			Dirty = false;
		}

		/// <summary>
		/// Sealed, so subclasses cannot change what the constructor runs; reloading throws away all
		/// local edits.
		/// </summary>
		protected sealed override void SetOriginalValues()
		{
			// A new collection is built rather than cleared; the setter notifies bound views so
			// they re-read CustomApplicationsList.
			CustomApplicationsList = new ObservableCollection<CustomApplication>();
			CustomApplicationsList.AddRange(_modelSelector.RemotingClientInstance.GetCustomApplications());
		}

		#region IDialogViewModel


		public string DialogTitle { get; }

		public IEnumerable<object> Buttons { get; }

		public void OnShow()
		{
		}

		public void OnClose(bool? result)
		{
		}

		public void OnClosing(System.ComponentModel.CancelEventArgs e, bool? result)
		{
		}

		public event EventHandler<CloseRequestedEventArgs> CloseRequested;

		#endregion


		#region Commands

		private GarroTiaCommandDelegate _addCustomAppCommand;

		public ICommand AddCustomAppCommand
		{
			get
			{
				if (_addCustomAppCommand == null)
				{
					_addCustomAppCommand = new GarroTiaCommandDelegate();
					_addCustomAppCommand.ExecuteTargets += AddCustomApp;
				}
				return _addCustomAppCommand;
			}
		}

		private GarroTiaCommandDelegate _addCustomAppVSphereCommand;

		public ICommand AddCustomAppVSphereCommand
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

		private GarroTiaCommandDelegate _modifyCustomAppCommand;

		public ICommand ModifyCustomAppCommand
		{
			get
			{
				if (_modifyCustomAppCommand == null)
				{
					_modifyCustomAppCommand = new GarroTiaCommandDelegate();
					_modifyCustomAppCommand.ExecuteTargets += ModifyCustomApp;
					// CanExecute depends only on whether something is selected; deleting clears
					// the selection, which disables this command again.
					_modifyCustomAppCommand.CanExecuteTargets += () => SelectedCustomApplication != null;
				}
				return _modifyCustomAppCommand;
			}
		}

		private GarroTiaCommandDelegate _deleteCustomAppCommand;

		public ICommand DeleteCustomAppCommand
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

		#endregion

		#region Commands Methods

		/// <summary>
		/// Deletion is refused while any save set has a Custom backup selection that points at this
		/// application's id or at the whole "Custom Applications" path. The error lists those save
		/// set names joined by ", ". Otherwise the user must confirm with Yes.
		/// </summary>
		private void DeleteCustomApp()
		{
			if (SelectedCustomApplication == null)
				return;
			var dialogService = GetService<IDialogService>();
			// For each selection path, GetCustomApplicationId extracts an id, and IsIdenticalPath
			// compares it with the selected application's id.
			List<string> saveSetsUsing = _modelSelector.RemotingClientInstance.SaveSetServerManager.GetRemotingSaveSets().Values
				.Where(saveSet => saveSet.GetBackupSelections()
					.Any(selectionItem => selectionItem.Type == FileAttributeType.Custom && (CustomApplicationPathHelper.GetCustomApplicationId(selectionItem.ItemPath).IsIdenticalPath(SelectedCustomApplication.Id) || selectionItem.ItemPath.IsIdenticalPath("Custom Applications")))).Select(saveSet => saveSet.SaveSetName).ToList();
			if (saveSetsUsing.Any())
			{
				dialogService.ShowMessage(String.Format(Strings.customAppDelete_error, string.Join(", ", saveSetsUsing)), Strings.group_application_custom, System.Windows.MessageBoxButton.OK, MessageType.Error);
				return;
			}

			if (dialogService.ShowMessage(Strings.customAppDelete_warning, Strings.group_application_custom, System.Windows.MessageBoxButton.YesNo, MessageType.Warning) != System.Windows.MessageBoxResult.Yes)
				return;
			CustomApplicationsList.Remove(SelectedCustomApplication);
			// Refreshing the default view updates bound views, and the selection is then cleared.
			CollectionViewSource.GetDefaultView(CustomApplicationsList).Refresh();
			SelectedCustomApplication = null;
			Dirty = true;
		}

		private void AddCustomApp()
		{


			// The dialog gets the current list along with the selector. The new application is
			// added only when the dialog returns true.
			var customApp = new RemoteSqlServerItemViewModel(_modelSelector, CustomApplicationsList);
			if (GetService<IDialogService>().Show(customApp) == true)
			{
				CustomApplicationsList.Add(customApp.GetCustomApp());
				CollectionViewSource.GetDefaultView(CustomApplicationsList).MoveCurrentTo(customApp);
				Dirty = true;
			}
		}

		private void AddVSphereCustomApp()
		{
			var customApp = new VMwareHypervisorItemViewModel(_modelSelector, CustomApplicationsList);
			if (GetService<IDialogService>().Show(customApp) == true)
			{
				CustomApplicationsList.Add(customApp.GetCustomApp());
				CollectionViewSource.GetDefaultView(CustomApplicationsList).MoveCurrentTo(customApp);
				Dirty = true;
			}
		}

		private void ModifyCustomApp()
		{
			// The index is taken first so the edited application replaces the original at the same
			// position. A null selection gives -1 and returns.
			int index = CustomApplicationsList.IndexOf(SelectedCustomApplication);
			if (SelectedCustomApplication == null || index < 0)
				return;
			// Only SQL Server and VMware hypervisor entries have an editor; any other type leaves
			// the list and Dirty unchanged.
			switch (SelectedCustomApplication.Type)
			{
				case GroupApplicationType.SQLServer:
					var customApp = new RemoteSqlServerItemViewModel(_modelSelector, CustomApplicationsList);
					// Init fills the dialog from the selected application before the dialog is
					// shown.
					customApp.Init(SelectedCustomApplication);
					if (GetService<IDialogService>().Show(customApp) == true)
					{
						CustomApplicationsList[index] = customApp.GetCustomApp();
						Dirty = true;
					}
					break;
				case GroupApplicationType.VMwareHypervisor:
					var customVSpherenApp = new VMwareHypervisorItemViewModel(_modelSelector, CustomApplicationsList);
					customVSpherenApp.Init(SelectedCustomApplication);
					if (GetService<IDialogService>().Show(customVSpherenApp) == true)
					{
						CustomApplicationsList[index] = customVSpherenApp.GetCustomApp();
						Dirty = true;
					}
					break;
			}
		}

		#endregion
	}
}
