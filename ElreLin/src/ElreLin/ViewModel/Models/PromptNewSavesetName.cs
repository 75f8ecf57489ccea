/*
 * Backs a rename dialog for a save set: it starts with the old name in SaveSetName, lets the view
 * edit it, and refuses to close on OK while the name is null or empty. Cancel always closes, and
 * OnClose does nothing, so the edited name is kept only in SaveSetName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GarraLia.Common.Service;
using GarraLia.ViewModel.Common;


namespace ElreLin.ViewModel.Models
{
	public class PromptNewSavesetName : ViewModelBase, IDialogViewModel
	{
		IViewModelSelector _modeleSelector;
		readonly DialogButton _okButton;
		readonly DialogButton _cancelButton;
		string _saveSetName;

		public string SaveSetName
		{
			get { return _saveSetName; }
			set { SetProperty(ref _saveSetName, value, "SaveSetName"); }
		}

		public string DialogTitle => Strings.rename_saveset_title;

		public PromptNewSavesetName(IViewModelSelector modelSelector,string oldName)
		{
			_modeleSelector = modelSelector;
			// Assigns the field directly, so no change notification is raised for the initial
			// value.
			_saveSetName = oldName;
			_okButton = new DialogButton { DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok };
			_cancelButton = new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel };
			Buttons = new[] { _okButton, _cancelButton };
		}

		public IEnumerable<object> Buttons { get; private set; }

		public void OnShow()
		{

		}

		public void OnClose(bool? result)
		{
		}

		/// <summary>
		/// Setting e.Cancel keeps the dialog open: OK with an empty name is refused, while Cancel
		/// (result false) closes even with an empty name.
		/// </summary>
		public void OnClosing(CancelEventArgs e, bool? result)
		{
			if (result==true && string.IsNullOrEmpty(SaveSetName))
				e.Cancel=true;
		}

		public event EventHandler<CloseRequestedEventArgs> CloseRequested;
		protected virtual void OnCloseRequested(bool? dialogResult)
		{
			EventHandler<CloseRequestedEventArgs> handler = CloseRequested;
			if (handler != null) handler(this, new CloseRequestedEventArgs(dialogResult));
		}
	}
}
