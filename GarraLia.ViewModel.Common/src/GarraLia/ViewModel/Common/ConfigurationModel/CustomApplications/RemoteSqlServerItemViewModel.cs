/*
 * Drives the dialog that edits one remote SQL Server custom application: its instance, database,
 * port, authentication, credentials and dump folders. The owner calls Init to load an existing
 * application, or skips Init for a new one, and calls GetCustomApp to read the edits back as a
 * CustomApplication. Every setter re-raises EnableTestButton, and most connection setters clear
 * _isAnalysed. When the user confirms with OK, OnClosing checks the required fields, rejects a
 * name already used by another entry in the shared list, can run the connection test, and checks
 * that both dump paths parse as URIs. The test runs the remoting call on a worker thread while the
 * window and its OK button are disabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ViewModel.Common.ConfigurationModel.CustomApplications
{
  public class RemoteSqlServerItemViewModel : ViewModelBase, IDialogWindowController, IDialogViewModel
  {
    /// <summary>
    /// The caller's list, read only for the duplicate-name check in OnClosing.
    /// </summary>
    private readonly ObservableCollection<CustomApplication> _customApplicationsList;
    private readonly IDialogService _dialogService;
    private readonly IViewModelSelector _modelSelector;
    /// <summary>
    /// True once the current settings have been loaded or tested. Changing a connection field sets
    /// it back to false, which makes OnClosing offer the test.
    /// </summary>
    private bool _isAnalysed;
    private bool _isEnabled;
    private double _width = 580;
    private double _height = 785;

    /// <summary>
    /// Set by OnClose so that a test failing after the dialog has closed shows no message.
    /// </summary>
    private bool _isClosed;
    /// <summary>
    /// Holds the wait cursor of a running test, so OnClose can hide it if the dialog closes first.
    /// </summary>
    private IDisposable _waitCursor;

    private RemoteSqlServerItem _remoteSqlServerItem;
    private string _customAppId;
    private ImpersonationCredentials _selectedProfile;
    private string _customApplicationName;
    private string _instanceName;
    private string _databaseName;
    private int _port;
    private bool _windowsAuthentication;
    private string _login;
    private string _password;
    private string _localDumpPath;
    private string _remoteDumpPath;
    private GarroTiaCommandDelegate _connectionTestCommand;

    /// <summary>
    /// Loads the known identities once for the profile list. Port starts at 1433 and the window
    /// starts enabled.
    /// </summary>
    public RemoteSqlServerItemViewModel(IViewModelSelector modelselector,
      ObservableCollection<CustomApplication> customApplicationsList)
    {
      _modelSelector = modelselector;
      _customApplicationsList = customApplicationsList;
      _dialogService = GetService<IDialogService>();
      DialogTitle = Strings.group_application_custom;
      CreateButtons();
      Profiles = _modelSelector.RemotingClientInstance.GetKnownIdentities().ToList();
      _remoteSqlServerItem = new RemoteSqlServerItem();
      Port = 1433;
      IsEnabled = true;
    }

    public void Init(CustomApplication customApplication)
    {
      CustomApplicationName = customApplication.Name;
      // Parameters missing from the stored application fall back to a default item.
      _remoteSqlServerItem = customApplication.GetParameters<RemoteSqlServerItem>() ?? new RemoteSqlServerItem();
      _customAppId = customApplication.Id;
      InstanceName = _remoteSqlServerItem.InstanceName;
      DatabaseName = _remoteSqlServerItem.DatabaseName;
      Port = _remoteSqlServerItem.Port;
      WindowsAuthentication = _remoteSqlServerItem.WindowsAuthentication;
      // The profile is matched by id; an id that matches no profile leaves SelectedProfile null.
      SelectedProfile = Profiles.FirstOrDefault(profile => profile.Id == _remoteSqlServerItem.ImpersonationCredentialId);
      Login = _remoteSqlServerItem.Login;
      Password = _remoteSqlServerItem.Password;
      LocalDumpPath = _remoteSqlServerItem.LocalDumpPath;
      RemoteDumpPath = _remoteSqlServerItem.RemoteDumpPath;

      // Set last, because the setters above clear _isAnalysed; the loaded settings count as
      // already tested.
      _isAnalysed = true;
    }

    /// <summary>
    /// Writes the current fields into the same _remoteSqlServerItem instance, so RunConnectionTest
    /// later reads the values just tested from it. The stored id is copied only when editing an
    /// existing application; otherwise the id is left as the constructor sets it.
    /// </summary>
    public CustomApplication GetCustomApp()
    {
      _remoteSqlServerItem.InstanceName = InstanceName;
      _remoteSqlServerItem.DatabaseName = DatabaseName;
      _remoteSqlServerItem.Port = Port;
      _remoteSqlServerItem.WindowsAuthentication = WindowsAuthentication;
      // When no profile is selected, the stored credential id is Guid.Empty.
      _remoteSqlServerItem.ImpersonationCredentialId = SelectedProfile?.Id ?? Guid.Empty;
      _remoteSqlServerItem.Login = Login;
      _remoteSqlServerItem.Password = Password;
      _remoteSqlServerItem.LocalDumpPath = LocalDumpPath;
      _remoteSqlServerItem.RemoteDumpPath = RemoteDumpPath;
      var app = new CustomApplication(GroupApplicationType.Custom, _remoteSqlServerItem) { Name = CustomApplicationName };
      if (!string.IsNullOrEmpty(_customAppId))
      {
        app.Id = _customAppId;
      }

      return app;
    }

    private void CreateButtons()
    {
      var buttons = new List<object>
      {
        new DialogButton { DialogResult = true,  IsDefault = true, Text = Strings.messageBox_ok},
        new DialogButton { DialogResult = false, IsCancel = true,  Text = Strings.messageBox_cancel }
      };

      // RunConnectionTest relies on the OK button being the first element of this array.
      Buttons = buttons.ToArray();
    }

    #region Implementation of IDialogViewModel

    /// <summary>
    /// Title of dialog window.
    /// </summary>
    public string DialogTitle { get; }

    /// <summary>
    /// Gets buttons (button descriptions) which are shown on a dialog window.
    /// </summary>
    public IEnumerable<object> Buttons { get; private set; }
    #endregion

    #region Implementation of IDialogWindowController

    /// <summary>
    /// Called when window is shown.
    /// </summary>
    public void OnShow()
    {
    }

    /// <summary>
    /// Called when window was closed.
    /// </summary>
    public void OnClose(bool? result)
    {
      _isClosed = true;

      // Make sure wait cursor hidden if dialog is close (Cancel contoller cancel ctrl+C)
      _waitCursor?.Dispose();
    }

    /// <summary>
    /// Only an OK result is checked, and each failed check sets e.Cancel to keep the dialog open.
    /// The method is async void, so any code after the await runs after the window has already
    /// handled the cancel.
    /// </summary>
    public async void OnClosing(CancelEventArgs e, bool? result)
    {
      if (result != true)
      {
        return;
      }

      // The test button's conditions also serve as the required-field check.
      if( !EnableTestButton)
      {
        _dialogService.ShowMessage(Strings.custom_app_warning, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Exclamation);
        e.Cancel = true;
        return;
      }

      // Names are compared with the current culture, ignoring case, and the entry being edited is
      // skipped by its id.
      if (_customApplicationsList.Any(c => c.Id != _customAppId && 0 == string.Compare(c.Name, CustomApplicationName, StringComparison.CurrentCultureIgnoreCase)))
      {
        _dialogService.ShowMessage(Strings.custom_app_already_exist, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Exclamation);
        e.Cancel = true;
        return;
      }

      // If the settings changed since the last test and the user answers No to closing untested,
      // the close is cancelled and the test runs. A passing test then closes the dialog with a
      // true result through CloseRequested. Answering Yes continues without a test.
      if (!_isAnalysed && _dialogService.ShowMessage(Strings.test_custom_app_warning, Strings.group_application_custom, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
      {
        e.Cancel = true;
        if (await RunConnectionTest())
        {
          OnCloseRequested(true);
        }
      }

      // Each dump path must parse as an absolute Uri; a relative path, an empty string or null
      // fails.
      if (!IsValidUri(RemoteDumpPath) || !IsValidUri(LocalDumpPath))
      {
        _dialogService.ShowMessage(Strings.invalid_folder_custom_app_warning, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Error);
        e.Cancel = true;
      }
    }

    /// <summary>
    /// True when the Uri constructor accepts the path; any exception yields false.
    /// </summary>
    private bool IsValidUri(string path)
    {
      try
      {
        var privateStorage = new Uri(path);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public event EventHandler<CloseRequestedEventArgs> CloseRequested;

    /// <summary>
    /// Lets the dialog close itself with a given result, for example after a successful test
    /// started from OnClosing.
    /// </summary>
    protected virtual void OnCloseRequested(bool? dialogResult)
    {
      CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
    }
    #endregion

    #region IDialogWindowController
    /// <summary>
    /// Filled once in the constructor; an empty list blocks Windows authentication.
    /// </summary>
    public List<ImpersonationCredentials> Profiles
    {
      get;
      private set;
    }

    public ImpersonationCredentials SelectedProfile
    {
      get { return _selectedProfile; }
      set
      {
        SetProperty(ref _selectedProfile, value, "SelectedProfile", "EnableTestButton");
      }
    }

    public string CustomApplicationName
    {
      get { return _customApplicationName; }
      set
      {
        SetProperty(ref _customApplicationName, value, "CustomApplicationName", "EnableTestButton");
      }
    }

    public string InstanceName
    {
      get
      {
        return _instanceName;
      }
      set
      {
        if (SetProperty(ref _instanceName, value, "InstanceName", "EnableTestButton"))
        {
          _isAnalysed = false;
        }
      }
    }
    
    public string DatabaseName
    {
      get
      {
        return _databaseName;
      }
      set
      {
        if (SetProperty(ref _databaseName, value, "DatabaseName", "EnableTestButton"))
        {
          _isAnalysed = false;
        }
      }
    }

    public int Port
    {
      get
      {
        return _port;
      }
      set
      {
        if (SetProperty(ref _port, value, "Port", "EnableTestButton"))
        {
          _isAnalysed = false;
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to use windows authentication when
    /// connecting to the SQL Server.
    /// </summary>
    public bool WindowsAuthentication
    {
      get
      {
        return _windowsAuthentication;
      }
      set
      {

        // Turning Windows authentication on when no profiles are known shows a warning. The field
        // is then written back to false directly and the change is raised, so the bound control
        // reverts.
        if (SetProperty(ref _windowsAuthentication, value, "WindowsAuthentication", "EnableTestButton"))
        {
          _isAnalysed = false;

          if (value)
          {
            if (Profiles == null || !Profiles.Any())
            {
              _dialogService.ShowMessage(Strings.customAppWindowsAuthentication_warning, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Exclamation);
              _windowsAuthentication = false;
              OnPropertyChanged("WindowsAuthentication");
            }
          }
        }
      }
    }

    /// <summary>
    /// The inverse of WindowsAuthentication; setting it goes through WindowsAuthentication's
    /// checks.
    /// </summary>
    public bool SqlServerAuthentication
    {
      get { return !WindowsAuthentication; }
      set { WindowsAuthentication = !value; }
    }

    public string Login
    {
      get
      {
        return _login;
      }
      set
      {
        if (SetProperty(ref _login, value, "Login", "EnableTestButton"))
        {
          _isAnalysed = false;
        }
      }
    }

    public string Password
    {
      get
      {
        return _password;
      }
      set
      {
        if (SetProperty(ref _password, value, "Password", "EnableTestButton"))
        {
          _isAnalysed = false;
        }
      }
    }

    /// <summary>
    /// Unlike the other connection fields, changing LocalDumpPath does not clear _isAnalysed.
    /// </summary>
    public string LocalDumpPath
    {
      get
      {
        return _localDumpPath;
      }
      set
      {
        SetProperty(ref _localDumpPath, value, "LocalDumpPath", "EnableTestButton");
      }
    }

    public string RemoteDumpPath
    {
      get
      {
        return _remoteDumpPath;
      }
      set
      {
        if (SetProperty(ref _remoteDumpPath, value, "RemoteDumpPath", "EnableTestButton"))
        {
          _isAnalysed = false;
        }
      }
    }

    /// <summary>
    /// Requires a name, instance, database, nonzero port and both dump paths. SQL Server
    /// authentication also needs a login and password, and Windows authentication also needs a
    /// selected profile.
    /// </summary>
    public bool EnableTestButton
    {
      get
      {

        var enableTest = !CustomApplicationName.IsNullOrEmpty() && !InstanceName.IsNullOrEmpty() &&
                         !DatabaseName.IsNullOrEmpty() && Port != 0 && !LocalDumpPath.IsNullOrEmpty() && !RemoteDumpPath.IsNullOrEmpty();

        if (!WindowsAuthentication)
        {
          enableTest = enableTest && !Login.IsNullOrEmpty() && !Password.IsNullOrEmpty();
        }
        else
        {
          enableTest = enableTest && SelectedProfile != null;
        }

        return enableTest;
      }
    }

    /// <summary>
    /// Created on first read; no CanExecute target is added here.
    /// </summary>
    public System.Windows.Input.ICommand ConnectionTestCommand
    {
      get
      {
        if (_connectionTestCommand == null)
        {
          _connectionTestCommand = new GarroTiaCommandDelegate();
          _connectionTestCommand.ExecuteTargets += (RunConnectionTestCommand);
        }
        return _connectionTestCommand;
      }
    }

    /// <summary>
    /// Wrapper that lets the command run the test and discard its result.
    /// </summary>
    private async void RunConnectionTestCommand()
    {
      await RunConnectionTest();
    }

    /// <summary>
    /// Returns true only when the remoting test succeeds and the remote dump folder is writable.
    /// Each failure shows its own message.
    /// </summary>
    private async Task<bool> RunConnectionTest()
    {
      // Set before the test runs, so a failed test also counts as analysed and OnClosing will not
      // offer the test again.
      _isAnalysed = true;
      var dialogService = GetService<IDialogService>();
      var buttonOk = (DialogButton)Buttons.First();

      try
      {
        // lock appli when all databases are being load
        IsEnabled = false;
        buttonOk.IsEnabled = false;

        // manage pointer and wait cursor
        _waitCursor = GetService<ICursorService>().ShowWaitCursor();

        // GetCustomApp runs on the worker thread and copies the current fields into
        // _remoteSqlServerItem before the remoting test.
        await Task.Factory.StartNew(() => { _modelSelector.RemotingClientInstance.TestCustomApplication(GetCustomApp()); });
      }
      catch
      {
        // A failure that arrives after the dialog has closed is dropped without a message.
        if (!_isClosed)
        {
          dialogService.ShowMessage(Strings.custom_app_sql_connection_failed, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Error);
        }

        return false;
      }
      finally
      {
        // Restores the window and the OK button and hides the cursor whether the test passed or
        // failed.
        buttonOk.IsEnabled = true;
        IsEnabled = true;
        _waitCursor?.Dispose();
        _waitCursor = null;
      }

      try
      {
        // Uses the dump path that GetCustomApp has just copied into _remoteSqlServerItem.
        if (!_modelSelector.RemotingClientInstance.IsFolderWritable(_remoteSqlServerItem.RemoteDumpPath))
        {
          dialogService.ShowMessage(Strings.local_folder_not_writable, Strings.group_application_custom, MessageBoxButton.OK, MessageType.Error);
          return false;
        }
      }
      catch (Exception ex)
      {
        dialogService.ShowError(ex);
        return false;
      }

      dialogService.ShowMessage(Strings.backup_test_Success, Strings.group_application_custom);

      return true;
    }

    /// <summary>
    /// Gets and sets if the modal window is enabled or not.
    /// </summary>
    public bool IsEnabled
    {
      get { return _isEnabled; }
      set
      {
        SetProperty(ref _isEnabled, value, "IsEnabled");
      }
    }

    public bool CanResize
    {
      get { return false; }
    }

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

    /// <summary>
    /// Gets and sets the width of the modal window.
    /// </summary>
    public double Width
    {
      get { return _width; }
      set
      {
        _width = value;
        OnPropertyChanged("Width");
      }
    }

    public double MinWidth
    {
      get { return _width; }
    }

    public double MaxWidth
    {
      get { return 650; }
    }

    /// <summary>
    /// Gets and sets the height of the modal window.
    /// </summary>
    public double Height
    {
      get { return _height; }
      set
      {
        _height = value;
        OnPropertyChanged("Height");
      }
    }

    public double MinHeight
    {
      get { return 50; }
    }

    public double MaxHeight
    {
      get { return SystemParameters.FullPrimaryScreenHeight; }
    }
    #endregion
  }
}
