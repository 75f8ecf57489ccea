/*
 * Drives a modal dialog that edits one VMware hypervisor custom application: its name, server,
 * server port, NFC host port, user and password. The constructor sets default ports, Init loads an
 * existing application's parameters, and GetCustomApp writes the edited values back into a new
 * CustomApplication. Changing any connection field clears the analysed flag, so OnClosing asks
 * before accepting untested settings. A connection test runs on a background task with the dialog
 * disabled and a wait cursor held in a shared field that OnClose also disposes. Names must stay
 * unique, ignoring case, across the shared application list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.ViewModel.Common;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ViewModel.Common.ConfigurationModel.CustomApplications
{
	public class VMwareHypervisorItemViewModel : ViewModelBase, IDialogWindowController, IDialogViewModel
	{
		private readonly IViewModelSelector _modelSelector;
		private readonly ObservableCollection<CustomApplication> _customApplicationsList;
		private readonly IDialogService _dialogService;
		private double _width = 460;
		private double _height = 430;
		/// <summary>
		/// Parameter object that GetCustomApp overwrites field by field; Init replaces it with the
		/// loaded application's parameters.
		/// </summary>
		private VMwareHypervisorItem _vMwareHypervisorItem;
		private string _szCustomApplicationName;
		private bool _bIsEnabled;
		private string _szServerName;
		private string _szUserName;
		private string _szUserPassword;
		/// <summary>
		/// True after Init or after any test run; every connection-field setter clears it when its
		/// value actually changes.
		/// </summary>
		private bool _bIsAnalysed;
		private bool _isWaitingVisible;
		/// <summary>
		/// Set by OnClose so that a test failing after the dialog has closed shows no error box.
		/// </summary>
		private bool _bIsClosed;
		private GarroTiaCommandDelegate _connectionTestCommand;
		private int? _nServerPort;
		private int? _nNfcHostPort;
		/// <summary>
		/// Held while a test runs; released by the test's finally block, or by OnClose if the
		/// dialog closes first.
		/// </summary>
		private IDisposable _waitCursor;
		/// <summary>
		/// Empty for a new application; it then keeps the id given by its constructor, and the
		/// duplicate-name check compares against other ids.
		/// </summary>
		private string _szCustomAppId;

		public VMwareHypervisorItemViewModel(IViewModelSelector modelselector, ObservableCollection<CustomApplication> customApplicationsList)
		{
			_modelSelector = modelselector;
			_customApplicationsList = customApplicationsList;
			_dialogService = GetService<IDialogService>();
			DialogTitle = Strings.group_application_custom;
			CreateButtons();
			_vMwareHypervisorItem = new VMwareHypervisorItem();
			IsEnabled = true;
			IsWaitingVisible = false;
			// Fields are set directly, with no change notification; 443 and 902 are the same
			// fallbacks GetCustomApp uses for a null port.
			_nServerPort = 443;
			_nNfcHostPort = 902;
		}

		public void Init(CustomApplication customApplication)
		{
			CustomApplicationName = customApplication.Name;
			// When the application has no parameters, a fresh item is used and the fields below
			// receive its unset values.
			_vMwareHypervisorItem = customApplication.GetParameters<VMwareHypervisorItem>() ?? new VMwareHypervisorItem();
			_szCustomAppId = customApplication.Id;
			ServerName = _vMwareHypervisorItem.Server;
			ServerPort = _vMwareHypervisorItem.Port;
			NfcHostPort = _vMwareHypervisorItem.NfcHostPort;
			UserName = _vMwareHypervisorItem.User;
			// The password is stored encrypted and decrypted here for editing; GetCustomApp
			// encrypts it again.
			UserPassword = _modelSelector.RemotingClientInstance.DecryptPasswordByPassPhrase(_vMwareHypervisorItem.Password);
			// Set last because the setters above clear it; a loaded application counts as already
			// tested.
			_bIsAnalysed = true;
		}

		public CustomApplication GetCustomApp()
		{
			_vMwareHypervisorItem.Server = ServerName;
			_vMwareHypervisorItem.User = UserName;
			// Only the encrypted form is stored in the parameter object that the returned
			// application carries.
			_vMwareHypervisorItem.Password = _modelSelector.RemotingClientInstance.EncryptPasswordByPassPhrase(UserPassword);
			_vMwareHypervisorItem.Port = ServerPort ?? 443;
			_vMwareHypervisorItem.NfcHostPort = NfcHostPort ?? 902;
			var customApp = new CustomApplication(GroupApplicationType.VMwareHypervisor, _vMwareHypervisorItem)
			{
				Name = CustomApplicationName
			};
			if (!string.IsNullOrEmpty(_szCustomAppId))
			{
				customApp.Id = _szCustomAppId;
			}
			return customApp;
		}

		private void CreateButtons()
		{
			var buttonsList = new List<Object>
			    {
			        new DialogButton
			            {
			                DialogResult = true,
			                IsDefault = true,
			                Text = Strings.messageBox_ok
			            },
			        new DialogButton
			            {
			                DialogResult = false,
			                IsCancel = true,
			                Text = Strings.messageBox_cancel
			            }
			    };
			// The OK button must stay first, because RunConnectionTest takes Buttons.First() as
			// the button to disable.
			Buttons = buttonsList.ToArray();
		}

		public IEnumerable<object> Buttons { get; private set; }

		public bool CanClose
		{
			get { return true; }
		}

		public bool CanMaximize
		{
			get { return false; }
		}

		public bool CanMinimize
		{
			get { return false; }
		}

		public bool CanResize
		{
			get { return false; }
		}

		public string DialogTitle { get; }

		public double MaxHeight
		{
			get { return SystemParameters.FullPrimaryScreenHeight; }
		}

		public double MinHeight
		{
			get { return 50d; }
		}

		public double Height
		{
			get { return _height; }
			set
			{
				this._height = value;
				OnPropertyChanged("Height");
			}
		}

		public double MaxWidth
		{
			get { return 650d; }
		}

		public double MinWidth
		{
			get { return 400d; }
		}

		public double Width
		{
			get { return _width; }
			set
			{
				this._width = value;
				OnPropertyChanged("Width");
			}
		}

		public event EventHandler<CloseRequestedEventArgs> CloseRequested;

		protected virtual void OnCloseRequested(bool? dialogResult)
		{
			CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
		}

		public void OnClose(bool? result)
		{
			_bIsClosed = true;
			// Releases the wait cursor if the dialog closes while a test is still running.
			_waitCursor?.Dispose();
		}

		/// <summary>
		/// Checks run only for OK, in this order: required fields, duplicate name, then tested
		/// state. e.Cancel is set before the await, so the cancellation takes effect before this
		/// async void method yields. Answering Yes closes without a test; answering No keeps the
		/// dialog open and runs one.
		/// </summary>
		public async void OnClosing(CancelEventArgs e, bool? result)
		{
			if (result != true)
			{
				return;
			}
			if (!EnableTestButton)
			{
				_dialogService.ShowMessage(Strings.custom_app_warning, Strings.group_application_custom,
					MessageBoxButton.OK, MessageType.Warning);
				e.Cancel = true;
				return;
			}
			// The application's own id is excluded, so renaming "Lab" to "lab" passes, while
			// another application already named "LAB" blocks it.
			if (_customApplicationsList.Any(c => c.Id != _szCustomAppId && String.Compare(c.Name, CustomApplicationName, StringComparison.CurrentCultureIgnoreCase) == 0))
			{
				_dialogService.ShowMessage(Strings.custom_app_already_exist, Strings.group_application_custom,
					MessageBoxButton.OK, MessageType.Warning);
				e.Cancel = true;
				return;
			}
			if (!_bIsAnalysed)
			{
				if (_dialogService.ShowMessage(Strings.test_custom_app_warning, Strings.group_application_custom,
					MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
				{
					e.Cancel = true;
					bool bConnected = await RunConnectionTest();
					if (bConnected)
					{
						// Closing again re-enters OnClosing; RunConnectionTest has set
						// _bIsAnalysed, so that pass lets the dialog close.
						OnCloseRequested(true);
					}
				}
			}
		}

		public void OnShow()
		{
		}

		public bool EnableTestButton
		{
			get
			{
				// Also drives the OK check in OnClosing, so every setter below notifies
				// EnableTestButton too.
				return !CustomApplicationName.IsNullOrEmpty() && !ServerName.IsNullOrEmpty() && !UserName.IsNullOrEmpty() && !UserPassword.IsNullOrEmpty() &&
				       ServerPort.HasValue && NfcHostPort.HasValue;
			}
		}

		// view model properties
		public string CustomApplicationName
		{
			get { return _szCustomApplicationName; }
			// Unlike the connection fields, renaming does not clear _bIsAnalysed, because the name
			// takes no part in the test.
			set { SetProperty(ref _szCustomApplicationName, value, "CustomApplicationName", "EnableTestButton"); }
		}

		public string ServerName
		{
			get { return _szServerName; }
			set
			{
				if (SetProperty(ref _szServerName, value, "ServerName", "EnableTestButton"))
				{
					_bIsAnalysed = false;
				}
			}
		}

		public int? ServerPort
		{
			get { return _nServerPort; }
			set
			{
				if (SetProperty(ref _nServerPort, value, "ServerPort", "EnableTestButton"))
				{
					_bIsAnalysed = false;
				}
			}
		}

		public int? NfcHostPort
		{
			get { return _nNfcHostPort; }
			set
			{
				if (SetProperty(ref _nNfcHostPort, value, "NfcHostPort", "EnableTestButton"))
				{
					_bIsAnalysed = false;
				}
			}
		}

		public string UserName
		{
			get { return _szUserName; }
			set
			{
				if (SetProperty(ref _szUserName, value, "UserName", "EnableTestButton"))
				{
					_bIsAnalysed = false;
				}
			}
		}

		public string UserPassword
		{
			get { return _szUserPassword; }
			set
			{
				if (SetProperty(ref _szUserPassword, value, "UserPassword", "EnableTestButton"))
				{
					_bIsAnalysed = false;
				}
			}
		}

		public bool IsWaitingVisible
		{
			get { return _isWaitingVisible; }
			set { SetProperty(ref _isWaitingVisible, value, "IsWaitingVisible"); }
		}

		//Test Connection
		public ICommand ConnectionTestCommand
		{
			get
			{
				// Created on first access, and only one handler is ever attached to it.
				if (_connectionTestCommand == null)
				{
					_connectionTestCommand = new GarroTiaCommandDelegate();
					_connectionTestCommand.ExecuteTargets += RunConnectionTestCommand;
				}
				return _connectionTestCommand;
			}
		}

		/// <summary>
		/// Command entry point; it discards the boolean that OnClosing uses.
		/// </summary>
		private async void RunConnectionTestCommand()
		{
			await RunConnectionTest();
		}

		private async Task<bool> RunConnectionTest()
		{
			// Set before the test, so even a failed test counts as analysed until a connection
			// field changes again.
			_bIsAnalysed = true;
			IDialogService dialogService = GetService<IDialogService>();
			var buttonOk = (DialogButton)Buttons.First();

			try
			{
				IsWaitingVisible = true;
				IsEnabled = false;
				buttonOk.IsEnabled = false;
				_waitCursor = GetService<ICursorService>().ShowWaitCursor();
				// The remote test runs on a worker thread; an exception it throws is rethrown by
				// the await and caught below.
				await Task.Factory.StartNew(() => _modelSelector.RemotingClientInstance.TestCustomApplication(GetCustomApp()));
			}
			catch
			{
				if (!_bIsClosed)
				{
					dialogService.ShowMessage(Strings.custom_app_sql_connection_failed, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Error);
				}
				return false;
			}
			finally
			{
				IsWaitingVisible = false;
				buttonOk.IsEnabled = true;
				IsEnabled = true;
				_waitCursor?.Dispose();
				_waitCursor = null;

			}
			// Reached only when the test threw no exception.
			dialogService.ShowMessage(Strings.backup_test_Success, Strings.group_application_custom);
			return true;

		}

		public bool IsEnabled
		{
			get { return _bIsEnabled; }
			set { SetProperty(ref _bIsEnabled, value, "IsEnabled"); }
		}
	}
}
