/*
 * Backs the dialog that asks for network-share credentials. The constructor fills its fields from
 * the request's NetworkShareCredentialsNeededEventArgs and from the identities the remoting client
 * already knows. The view edits those fields through the properties, and OnClose writes the chosen
 * answer back into the same args object. When known identities exist, the dialog starts in
 * existing-credentials mode with the first one selected. ValidateInput runs from the setters that
 * affect it and keeps the OK button enabled only when the current mode has what it needs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GarraLia.Common.Service;
using GarraLia.Common.Utils.Extensions;
using GarraLia.RemotingSharedLib;
using GarraLia.ViewModel.Common;
using ElreLin.ViewModel.Models.ConfigurationModel;
using Environment = System.Environment;

namespace ElreLin.ViewModel.Models
{
	public class PromptCredentialsViewModel : ViewModelBase, IDialogViewModel
	{
		/// <summary>
		/// The request being answered; OnClose writes the result into this same object, so the
		/// answer travels back through the args that were passed in.
		/// </summary>
		readonly NetworkShareCredentialsNeededEventArgs _args;
		readonly DialogButton _okButton;
		readonly DialogButton _cancelButton;

		bool _useExistingCredentials;
		ObservableCollection<ImpersonationCredentialsViewModel> _existingCredentials;
		ImpersonationCredentialsViewModel _selectedCredentials;
		bool _hasExistingCredentials;
		string _pathLabel;
		string _domain;
		string _userName;
		string _password;

		public PromptCredentialsViewModel(NetworkShareCredentialsNeededEventArgs args)
		{
			_args = args;

			// The buttons must exist before the property setters below run, because the UserName
			// and UseExistingCredentials setters call ValidateInput, which sets
			// _okButton.IsEnabled.
			_okButton = new DialogButton { DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok };
			_cancelButton = new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel };
			Buttons = new[] { _okButton, _cancelButton };

			Domain = args.Domain;
			UserName = args.Username;
			Password = args.Password;
			PathLabel = GetLabel(args.DisplayedPath, args.Path);
			ExistingCredentials = GetService<IRemotingClient>().GetKnownIdentities().Select(cred => new ImpersonationCredentialsViewModel(cred, isnew: false)).ToObservableCollection();
			if (ExistingCredentials.Count > 0)
			{
				// Setting UseExistingCredentials first briefly disables OK because nothing is
				// selected yet; assigning SelectedCredentials right after enables it again.
				HasExistingCredentials = true;
				UseExistingCredentials = true;
				SelectedCredentials = ExistingCredentials.First();
			}
			// Pre-fills the current Windows account only when the request carried neither a domain
			// nor a user name; a request with just one of them is left as given.
			if (string.IsNullOrEmpty(Domain) && string.IsNullOrEmpty(UserName))
			{
				Domain = Environment.UserDomainName;
				UserName = Environment.UserName;
			}
		}

		/// <summary>
		/// Appends a label in parentheses to displayedPath. For a UNC path such as \\srv\data\x,
		/// Uri gives Host "srv" and Segments "/", "data/", "x", so role is "data" and both go into
		/// the label format; a server-only path leaves role empty. For other paths the volume label
		/// is added only for a fixed drive whose root exists; otherwise displayedPath is returned
		/// unchanged.
		/// </summary>
		string GetLabel(string displayedPath, string path)
		{
			Uri uri = new Uri(path);
			string label = null;
			if (uri.IsUnc)
			{
				string server = uri.Host;
				string role = uri.Segments.Length < 2 ? "" : uri.Segments[1].TrimEnd('/');
				label = string.Format(Strings.networkDrive_labelFormat, role, server);
			}
			else
			{
				DriveInfo driveInfo = new DriveInfo(path);
				if (driveInfo.RootDirectory.Exists && driveInfo.DriveType == DriveType.Fixed)
				{
					label = driveInfo.VolumeLabel;
				}
			}
			return label != null ? string.Format("{0} ({1})", displayedPath, label) : displayedPath;
		}

		public string DialogTitle => Strings.credentials_needed;

		public IEnumerable<object> Buttons { get; private set; }

		public void OnShow()
		{

		}

		/// <summary>
		/// Acts only on OK. In existing mode it passes only the selected identity's Id, and leaves
		/// Handled untouched if nothing is selected. In new mode it clears any Id and copies the
		/// typed domain, user name and password.
		/// </summary>
		public void OnClose(bool? result)
		{
			if (result == true)
			{
				if (_useExistingCredentials)
				{
					if (_selectedCredentials != null)
					{
						_args.ExistingCredentialsId = _selectedCredentials.Id;
						_args.Handled = true;
					}
				}
				else
				{
					_args.ExistingCredentialsId = null;
					_args.Domain = _domain;
					_args.Username = _userName;
					_args.Password = _password;
					_args.Handled = true;
				}
			}
		}

		public void OnClosing(CancelEventArgs e, bool? result)
		{

		}

		public event EventHandler<CloseRequestedEventArgs> CloseRequested;
		protected virtual void OnCloseRequested(bool? dialogResult)
		{
			EventHandler<CloseRequestedEventArgs> handler = CloseRequested;
			if (handler != null) handler(this, new CloseRequestedEventArgs(dialogResult));
		}

		/// <summary>
		/// Switches which rule ValidateInput applies, and also raises UseNewCredentials because
		/// that property is derived from this one.
		/// </summary>
		public bool UseExistingCredentials
		{
			get { return _useExistingCredentials; }
			set
			{
				_useExistingCredentials = value;
				ValidateInput();
				OnPropertyChanged("UseExistingCredentials");
				OnPropertyChanged("UseNewCredentials");
			}
		}

		public bool UseNewCredentials
		{
			get { return !UseExistingCredentials; }
		}

		public ObservableCollection<ImpersonationCredentialsViewModel> ExistingCredentials
		{
			get { return _existingCredentials; }
			set
			{
				_existingCredentials = value;
				OnPropertyChanged("ExistingCredentials");
			}
		}

		public ImpersonationCredentialsViewModel SelectedCredentials
		{
			get { return _selectedCredentials; }
			set
			{
				_selectedCredentials = value;
				ValidateInput();
				OnPropertyChanged("SelectedCredentials");
			}
		}

		public bool HasExistingCredentials
		{
			get { return _hasExistingCredentials; }
			set
			{
				_hasExistingCredentials = value;
				OnPropertyChanged("HasExistingCredentials");
			}
		}

		public string PathLabel
		{
			get { return _pathLabel; }
			set
			{
				_pathLabel = value;
				OnPropertyChanged("PathLabel");
			}
		}

		public string Domain
		{
			get { return _domain; }
			set
			{
				_domain = value;
				OnPropertyChanged("Domain");
			}
		}

		public string UserName
		{
			get { return _userName; }
			set
			{
				_userName = value;
				ValidateInput();
				OnPropertyChanged("UserName");
			}
		}

		public string Password
		{
			get { return _password; }
			set
			{
				_password = value;
				OnPropertyChanged("Password");
			}
		}

		/// <summary>
		/// In existing mode OK needs a selection; in new mode it needs a non-empty user name.
		/// Domain and Password never affect it, so their setters do not call this.
		/// </summary>
		void ValidateInput()
		{
			if (_useExistingCredentials)
				_okButton.IsEnabled = _selectedCredentials != null;
			else
				_okButton.IsEnabled = !string.IsNullOrEmpty(UserName);
		}
	}
}
