/*
 * Edits the list of systematic file extensions held by the remote client and writes it back on
 * apply. Each extension string is kept twice: in the FileGroup _data that is sent back, and as a
 * FileExtensionViewModel in Extensions, which the view binds to. Every add, delete or rename
 * updates both lists. Dirty combines the page's own flag with the items' flags, and an item's
 * Dirty change is forwarded as this view model's Dirty notification. SetOriginalValues reloads
 * both lists from the remote client, which is how CancelChanges discards edits, and ApplyChanges
 * sends _data and clears every flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GarroTia.Common.Service;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
	public class SystematicExtConfigurationViewModelBase : ConfigurationViewModelBase, IDialogViewModel
	{
		/// <summary>
		/// Plain extension list passed to SetSystematicExtensions and to each
		/// FileExtensionViewModel constructor.
		/// </summary>
		private FileGroup _data;
		private ObservableCollection<FileExtensionViewModel> _extensions = new ObservableCollection<FileExtensionViewModel>();
		private FileExtensionViewModel _selectedExtension;
		/// <summary>
		/// Page-level flag for list changes; edits to a single item are tracked on that item.
		/// </summary>
		private bool _dirty;
		private GarroTiaCommandDelegate _addExtension;
		private GarroTiaCommandDelegate _deleteExtension;
		private GarroTiaCommandDelegate _modifyExtension;

		public SystematicExtConfigurationViewModelBase(IViewModelSelector modelselector) : base(modelselector)
		{
			SetOriginalValues();
			Dirty = false;
		}

		/// <summary>
		/// Sealed because the constructor calls it. Each call builds a fresh FileGroup and new item
		/// view models instead of clearing the old ones. The selection falls to the first item, or
		/// to null for an empty list.
		/// </summary>
		protected sealed override void SetOriginalValues()
		{
			_data = new FileGroup();
			_data.Extensions.AddRange(_modelSelector.RemotingClientInstance.GetSystematicExtensions());
			Extensions = new ObservableCollection<FileExtensionViewModel>(_data.Extensions.Select(p => new FileExtensionViewModel(_data, p)));
			foreach (var v in Extensions) v.PropertyChanged += extension_PropertyChanged;
			SelectedExtension = Extensions.FirstOrDefault();
		}

		private void extension_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Dirty")
				OnPropertyChanged("Dirty");
		}

		private void AddExtension()
		{
			var input = new SimpleTextInputViewModel(Strings.filegroups_newfileextension, Strings.filegroups_fileextension);
			var dlgres = this.GetService<IDialogService>().Show(input);
			if (dlgres == false)
				return;
			// Input is normalised to lower case with a leading dot, so " TXT " becomes ".txt"; the
			// duplicate check then compares without regard to case.
			var extension = input.InputText.ToLower().Trim();
			if (!extension.StartsWith("."))
				extension = "." + extension;
			if (Extensions.Any(p => p.Extension.ToLower() == extension))
			{
				this.GetService<IDialogService>().ShowMessage(string.Format(Strings.SystematicExt_extensionexists, extension));
				return;
			}
			// The new item starts dirty and is hooked to the forwarding handler like the loaded
			// ones, then it is added to both lists and selected.
			var fe = new FileExtensionViewModel(_data, extension);
			fe.Dirty = true;
			fe.PropertyChanged += extension_PropertyChanged;
			Extensions.Add(fe);
			_data.Extensions.Add(extension);
			SelectedExtension = Extensions.LastOrDefault();
			Dirty = true;
		}

		private void DeleteExtension()
		{
			var userres = this.GetService<IDialogService>().ShowMessage(
				Strings.configuration_SystematicExtensionsWarning,
				Strings.configuration_SystematicExtensionstitle,
				MessageBoxButton.YesNo,
				MessageType.GeneralWarning);
			if (userres != MessageBoxResult.Yes)
				return;
			// Items are gathered first because removing from _extensions while the Where query
			// enumerates it would break that enumeration. Every item with IsSelected set is
			// deleted, not only SelectedExtension.
			var toRemove = new List<FileExtensionViewModel>();
			foreach (var v in _extensions.Where(e => e.IsSelected))
			{
				v.Deleted = true;
				toRemove.Add(v);
				Dirty = true;
			}
			foreach (var v in toRemove)
			{
				_extensions.Remove(v);
				_data.Extensions.Remove(v.Extension);
			}
			if (toRemove.Count > 0)
				SelectedExtension = Extensions.FirstOrDefault();
		}

		private void ModifyExtension()
		{
			if (_selectedExtension == null)
				return;
			var input = new SimpleTextInputViewModel(Strings.filegroups_modifyfileextension, Strings.filegroups_fileextension, _selectedExtension.Extension);
			var dlgres = this.GetService<IDialogService>().Show(input);
			if (dlgres != true)
				return;
			// Same normalisation as AddExtension; for example "JPEG" becomes ".jpeg".
			var extension = input.InputText.ToLower().Trim();
			if (!extension.StartsWith("."))
				extension = "." + extension;
			if (Extensions.Any(p => p.Extension == extension))
			{
				this.GetService<IDialogService>().ShowMessage(string.Format(Strings.SystematicExt_extensionexists, extension));
				return;
			}
			// Removing and re-adding the string keeps _data in step with the item; the renamed
			// value ends up at the end of _data.
			_data.Extensions.Remove(_selectedExtension.Extension);
			_selectedExtension.Extension = extension;
			_data.Extensions.Add(_selectedExtension.Extension);
			Dirty = true;
		}

		public ObservableCollection<FileExtensionViewModel> Extensions
		{
			get { return _extensions; }
			set
			{
				_extensions = value;
				OnPropertyChanged("Extensions");
			}
		}

		public FileExtensionViewModel SelectedExtension
		{
			get { return _selectedExtension; }
			set
			{
				_selectedExtension = value;
				OnPropertyChanged("SelectedExtension");
			}
		}

		public bool Dirty
		{
			// True when any item is dirty or the page flag is set; the setter changes only the
			// page flag.
			get { return Extensions.Any(p => p.Dirty) || _dirty; }
			set { SetProperty(ref _dirty, value, "Dirty"); }
		}

		#region Commands

		public ICommand AddExtensionCommand
		{
			get
			{
				if (_addExtension != null) return _addExtension;
				_addExtension = new GarroTiaCommandDelegate(HistoryCommand.SystematicExtension_Add.ToString());
				_addExtension.ExecuteTargets += AddExtension;
				return _addExtension;
			}
		}

		public ICommand DeleteExtensionCommand
		{
			get
			{
				if (_deleteExtension == null)
				{
					_deleteExtension = new GarroTiaCommandDelegate(HistoryCommand.SystematicExtension_Remove.ToString());
					_deleteExtension.ExecuteTargets += DeleteExtension;
					_deleteExtension.CanExecuteTargets += () => !(SelectedExtension == null);
				}
				return _deleteExtension;
			}
		}

		public ICommand ModifyExtensionCommand
		{
			get
			{
				if (_modifyExtension == null)
				{
					_modifyExtension = new GarroTiaCommandDelegate(HistoryCommand.SystematicExtension_Modify.ToString());
					_modifyExtension.ExecuteTargets += ModifyExtension;
					_modifyExtension.CanExecuteTargets += () => !(SelectedExtension == null);
				}
				return _modifyExtension;
			}
		}

		#endregion

		public override void CancelChanges()
		{
			SetOriginalValues();
			Dirty = false;
		}

		public override bool IsDirty
		{
			get { return Dirty; }
		}

		/// <summary>
		/// Does not call the base implementation: the list is pushed with SetSystematicExtensions
		/// instead of synchronizing and saving the configuration. Item flags are cleared first, so
		/// Dirty, and therefore Save, reports no remaining edits.
		/// </summary>
		public override void ApplyChanges()
		{
			foreach (var fev in Extensions)
				fev.Dirty = false;
			_modelSelector.RemotingClientInstance.SetSystematicExtensions(_data.Extensions);
			Dirty = false;
		}

		#region IDialogViewModel Members

		public string DialogTitle { get; set; }

		public IEnumerable<object> Buttons { get; set; }

		public void OnShow()
		{
		}

		/// <summary>
		/// A true dialog result commits through Save; any other result leaves the edits pending.
		/// </summary>
		public void OnClose(bool? result)
		{
			if (result == true)
			{
				Save();
			}
		}

		public void OnClosing(CancelEventArgs e, bool? result)
		{
		}
		#endregion

		public event EventHandler<CloseRequestedEventArgs> CloseRequested;
		protected virtual void OnCloseRequested(bool? dialogResult)
		{
			// Copying the delegate before the null check keeps a concurrent unsubscribe from
			// nulling it between the check and the call.
			var handler = CloseRequested;
			if (handler != null)
				handler(this, new CloseRequestedEventArgs(dialogResult));
		}

		public override object GetActionContext()
		{
			// Anonymous object that holds the current extension strings as an array.
			return new { Extensions = Extensions.Select(s => s.Extension).ToArray() };
		}
	}
}
