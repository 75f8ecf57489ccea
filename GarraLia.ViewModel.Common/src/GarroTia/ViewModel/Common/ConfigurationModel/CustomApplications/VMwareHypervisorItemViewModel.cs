/*
 * Backs a fixed-size modal dialog that edits one VMware hypervisor custom application. Init copies
 * a stored CustomApplication's parameters into bindable fields, and GetCustomApp writes the fields
 * back into a reused VMwareHypervisorItem and wraps it in a new CustomApplication. A connection
 * test sends that built application to the remoting client on a worker task, with the dialog and
 * its OK button disabled meanwhile. The _bIsAnalysed flag ties these parts together: editing a
 * connection field clears it, and a test or Init sets it. OnClosing uses it, along with the
 * required-field check and a case-insensitive name check, to decide whether OK may close the
 * dialog.
 */
using GarroTia.Common;
using GarroTia.Common.Service;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Business.DataSources;
using GarroTia.RemotingSharedLib.Business.EventLog;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.ResolutionContext;
using GarroTia.RemotingSharedLib.Communication;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.Utils.Extensions.Core;
using GarroTia.ViewModel.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace GarroTia.ViewModel.Common.ConfigurationModel.CustomApplications
{
    public class VMwareHypervisorItemViewModel : ViewModelBase, IDialogWindowController, IDialogViewModel
    {
        private readonly IViewModelSelector _modelSelector;
        private readonly ObservableCollection<CustomApplication> _customApplicationsList;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Parameter object that GetCustomApp overwrites and reuses on every call, so each test and
        /// each save sends the same instance carrying the latest field values.
        /// </summary>
        private VMwareHypervisorItem _vMwareHypervisorItem;
        private bool _bIsEnabled;
        /// <summary>
        /// True once the current connection settings were loaded by Init or tried by
        /// RunConnectionTest; the server, port, NFC port, user and password setters clear it, while
        /// the name setter does not.
        /// </summary>
        private bool _bIsAnalysed;
        /// <summary>
        /// Set by OnClose so that a test which fails after the dialog has closed shows no error
        /// box.
        /// </summary>
        private bool _bIsClosed;
        /// <summary>
        /// Handle for the wait cursor during a test; RunConnectionTest's finally block disposes and
        /// nulls it, and OnClose also disposes it if the dialog closes mid-test.
        /// </summary>
        private IDisposable _waitCursor;

        /// <summary>
        /// Stays null for a new entry; Init stores the edited entry's Id so GetCustomApp keeps it
        /// and the duplicate-name check skips the entry itself.
        /// </summary>
        private string _szCustomAppId;
        private string _szCustomApplicationName;
        private string _szServerName;
        private string _szUserName;
        private string _szUserPassword;
        private bool _isWaitingVisible;
        private int? _nServerPort;
        private int? _nNfcHostPort;

        private double _width = 460;
        private double _height = 430;

        // Commands
        private GarroTiaCommandDelegate connectionTestCommand;

        public VMwareHypervisorItemViewModel(IViewModelSelector modelselector, ObservableCollection<CustomApplication> customApplicationsList)
        {
            this._modelSelector = modelselector;
            this._customApplicationsList = customApplicationsList;

            this._dialogService = this.GetService<IDialogService>();
            this.DialogTitle = Strings.group_application_custom;
            this.CreateButtons();

            this._vMwareHypervisorItem = new VMwareHypervisorItem();
            this.IsEnabled = true;
            this.IsWaitingVisible = false;

            // The ports are set on the fields, not the properties, so no change notification is
            // raised; 443 and 902 are the same defaults GetCustomApp falls back to when a port box
            // is left empty.
            this._nServerPort = 443;
            this._nNfcHostPort = 902;
        }

        public void Init(CustomApplication customApplication)
        {
            this.CustomApplicationName = customApplication.Name;
            // A stored application without parameters gets an empty item instead of null, so the
            // reads below have an object to read from.
            this._vMwareHypervisorItem = customApplication.GetParameters<VMwareHypervisorItem>() ?? new VMwareHypervisorItem();
            this._szCustomAppId = customApplication.Id;
            this.ServerName = this._vMwareHypervisorItem.Server;
            this.ServerPort = this._vMwareHypervisorItem.Port;
            this.NfcHostPort = this._vMwareHypervisorItem.NfcHostPort;
            this.UserName = this._vMwareHypervisorItem.User;
            // The password is kept encrypted with the remoting client's pass phrase and decrypted
            // only for editing; GetCustomApp encrypts it again the same way.
            this.UserPassword = this._modelSelector.RemotingClientInstance.DecryptPasswordByPassPhrase(this._vMwareHypervisorItem.Password);
            // Must come last: the property setters above clear _bIsAnalysed, and this line marks
            // the loaded settings as already accepted, so closing with OK does not ask for a test.
            this._bIsAnalysed = true;
        }

        public CustomApplication GetCustomApp()
        {
            // Copies the current field values into the shared item on each call, so the result
            // reflects every edit made since Init.
            this._vMwareHypervisorItem.Server = this.ServerName;
            this._vMwareHypervisorItem.User = this.UserName;
            this._vMwareHypervisorItem.Password = this._modelSelector.RemotingClientInstance.EncryptPasswordByPassPhrase(this.UserPassword);
            // Null ports, from an emptied box, fall back to defaults; for example, ServerPort null
            // gives Port 443 and NfcHostPort null gives 902.
            this._vMwareHypervisorItem.Port = this.ServerPort ?? 443;
            this._vMwareHypervisorItem.NfcHostPort = this.NfcHostPort ?? 902;

            CustomApplication result = new CustomApplication(GroupApplicationType.VmWareHypervisor, _vMwareHypervisorItem)
            {
                Name = this.CustomApplicationName
            };

            // A new entry keeps whatever Id the CustomApplication constructor gives it; an edited
            // one gets its stored Id back, so the result carries the same Id as the entry being
            // edited.
            if (!string.IsNullOrEmpty(this._szCustomAppId))
            {
                result.Id = this._szCustomAppId;
            }

            return result;
        }

        #region IDialogViewModel

        private void CreateButtons()
        {   
            // Order matters: RunConnectionTest takes the first button as the OK button so it can
            // disable it during a test.
            List<object> buttonlist = new List<object>();
            buttonlist.Add(
                new DialogButton {
                    DialogResult = true,
                    IsDefault = true,
                    Text = Strings.messageBox_ok });
            buttonlist.Add(
                new DialogButton {
                    DialogResult = (bool?)false,
                    IsCancel = true,
                    Text = Strings.messageBox_cancel }
        );
            this.Buttons = buttonlist.ToArray();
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
            get { return 50; }
        }

        public double Height
        {
            get { return this._height; }
            set
            {
                this._height = value;
                OnPropertyChanged("Height");
            }
        }

        public double MaxWidth
        {
            get { return 650; }
        }

        public double MinWidth
        {
            get { return 400; }
        }

        public double Width
        {
            get { return this._width; }
            set
            {
                this._width = value;
                OnPropertyChanged("Width");
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            EventHandler<CloseRequestedEventArgs> handler = CloseRequested;
            if (handler != null) handler(this, new CloseRequestedEventArgs(dialogResult));
        }

        public void OnClose(bool? result)
        {
            this._bIsClosed = true;
            this._waitCursor?.Dispose();
        }

        /// <summary>
        /// Any result other than true, such as Cancel, closes without checks.
        /// </summary>
        public async void OnClosing(CancelEventArgs e, bool? result)
        {
            if (result != true)
                return;

            // Every required field must be filled, the same condition that enables the test
            // button; otherwise the close is cancelled with a warning.
            if (!this.EnableTestButton)
            {
                this._dialogService.ShowMessage(Strings.custom_app_warning, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Warning);
                e.Cancel = true;
                return;
            }

            // Blocks a name already used by another entry, compared case-insensitively in the
            // current culture; for example, an existing "Esx1" rejects "ESX1", but an edited entry
            // may keep its own name because its Id is excluded.
            if (this._customApplicationsList.Any(c => c.Id != this._szCustomAppId && string.Compare(c.Name, this.CustomApplicationName, StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                this._dialogService.ShowMessage(Strings.custom_app_already_exist, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Warning);
                e.Cancel = true;
                return;
            }

            // For settings changed since the last test or Init, the user is asked. Answering Yes
            // closes without a test; answering No cancels this close, runs the test and, on
            // success, closes the dialog through CloseRequested with a true result.
            if (!this._bIsAnalysed && this._dialogService.ShowMessage(Strings.test_custom_app_warning, Strings.group_application_custom, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
            {
                // e.Cancel must be set before the await, because an async void handler returns to
                // its caller at the first await and the close decision is read at that point.
                e.Cancel = true;
                if (await this.RunConnectionTest())
                    this.OnCloseRequested(true);
            }
        }

        // Invoked when view is loaded
        public void OnShow()
        {
        }

        #endregion /IDialogViewModel

        #region Public Properties

        public bool EnableTestButton
        {
            // True only when the name, server, user and password are non-empty and both ports have
            // values; each of these setters notifies this name so bound controls re-evaluate it.
            get { return !this.CustomApplicationName.IsNullOrEmpty() && !this.ServerName.IsNullOrEmpty() && this.ServerPort != null && !this.UserName.IsNullOrEmpty() && !this.UserPassword.IsNullOrEmpty() && this.NfcHostPort != null; }
        }

        public string CustomApplicationName
        {
            get
            {
                return this._szCustomApplicationName;
            }
            set
            {
                SetProperty(ref this._szCustomApplicationName, value, new string[] { "CustomApplicationName", "EnableTestButton" });
            }
        }

        public string ServerName
        {
            get
            {
                return this._szServerName;
            }
            set
            {
                // When SetProperty reports a change, the settings count as untested again and
                // OnClosing will offer a test.
                if (SetProperty(ref this._szServerName, value, new string[] { "ServerName", "EnableTestButton" }))
                    this._bIsAnalysed = false;
            }
        }
        public int? ServerPort
        {
            get
            {
                return this._nServerPort;
            }
            set
            {
                if (SetProperty(ref this._nServerPort, value, new string[] { "ServerPort", "EnableTestButton" }))
                    this._bIsAnalysed = false;
            }
        }

        public int? NfcHostPort
        {
            get
            {
                return this._nNfcHostPort;
            }
            set
            {
                if (SetProperty(ref this._nNfcHostPort, value, new string[] { "NfcHostPort", "EnableTestButton" }))
                    this._bIsAnalysed = false;
            }
        }

        public string UserName
        {
            get
            {
                return this._szUserName;
            }
            set
            {
                if (SetProperty(ref this._szUserName, value, new string[] { "UserName", "EnableTestButton" }))
                    this._bIsAnalysed = false;
            }
        }

        public string UserPassword
        {
            get
            {
                return this._szUserPassword;
            }
            set
            {
                if (SetProperty(ref this._szUserPassword, value, new string[] { "UserPassword", "EnableTestButton" }))
                    this._bIsAnalysed = false;
            }
        }

        public bool IsWaitingVisible
        {
            get
            {
                return this._isWaitingVisible;
            }
            set
            {
                SetProperty(ref this._isWaitingVisible, value, new string[] { "IsWaitingVisible" });
            }
        }


        //--------------------------------------------------------------------
        public ICommand ConnectionTestCommand
        {
            get
            {
                // Created on first read and then reused, so the handler is attached only once.
                if (this.connectionTestCommand == null)
                {
                    this.connectionTestCommand = new GarroTiaCommandDelegate();
                    this.connectionTestCommand.ExecuteTargets += RunConnectionTestCommand;
                }
                return this.connectionTestCommand;
            }
        }

        #endregion /Public Properties

        #region Private Methods

        //--------------------------------------------------------------------
        private async void RunConnectionTestCommand()
        {
            // Wrapper that lets the command start the test; the bool result is dropped because the
            // test shows its own message.
            await this.RunConnectionTest();
        }

        //--------------------------------------------------------------------
        private async Task<bool> RunConnectionTest()
        {
            // Set before the try, so a failed test also counts as analysed and OnClosing will not
            // ask again until a connection field changes.
            this._bIsAnalysed = true;
            IDialogService dialogService = this.GetService<IDialogService>();
            DialogButton buttonOk = (DialogButton)this.Buttons.First();
            try
            {
                this.IsWaitingVisible = true;
                this.IsEnabled = false;
                buttonOk.IsEnabled = false;
                this._waitCursor = this.GetService<ICursorService>().ShowWaitCursor();
                // The remoting call runs on a worker task so the dialog stays responsive; any
                // exception it throws surfaces at the await and lands in the catch.
                await Task.Factory.StartNew(() => {
                    ((IRemotingConfig)this._modelSelector.RemotingClientInstance).TestCustomApplication(this.GetCustomApp());
                });
            }
            catch
            {
                if (!this._bIsClosed)
                    dialogService.ShowMessage(Strings.custom_app_sql_connection_failed, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Error);
                // The finally block still runs before this return, restoring the controls and the
                // cursor.
                return false;
            }
            finally
            {
                this.IsWaitingVisible = false;
                buttonOk.IsEnabled = true;
                this.IsEnabled = true;
                this._waitCursor?.Dispose();
                this._waitCursor = null;
            }
            // Reached only when the remote test did not throw; the success message shows after the
            // finally block has re-enabled the dialog.
            dialogService.ShowMessage(Strings.backup_test_Success, Strings.group_application_custom);
            return true;
        }

        #endregion /Private Methods

        #region IDataErrorInfo
        public bool IsEnabled
        {
            get
            {
                return this._bIsEnabled;
            }
            set
            {
                SetProperty(ref this._bIsEnabled, value, new string[] { "IsEnabled" });
            }
        }
        #endregion /IDataErrorInfo
    }

}
