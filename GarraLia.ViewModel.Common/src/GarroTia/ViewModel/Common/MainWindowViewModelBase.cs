/*
 * Drives the main application window: the constructor loads the product logo, resolves a default
 * and a "real" remoting client and subscribes to their message, restart, credential and validation
 * events, and creates a shell-extension listener. Init must run next; it checks the Windows
 * service, waits for the server, connects, loads the software configuration and builds the tray
 * icon service, and GotoFirstView then initialises the client and starts the shell listener. Later
 * events (synchronisation, settings updates, server messages) are moved onto the UI dispatcher,
 * where they reload preferences and save sets or open dialogs through IDialogService. The shared
 * state is the remoting client, the save set collection, the restricted-access flag with its
 * access list, and the tray service. Subclasses supply the concrete views, menus and dashboard
 * through the abstract members, while this class builds the HTML status report and handles
 * configuration import and export.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Xsl;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using GarroTia.Common.Service;
using GarroTia.Common.Service.Implementation;
using GarroTia.Common.Utils;
using GarroTia.Common.Utils.Collections;
using GarroTia.Common.Utils.Extensions;
using GarroTia.Common.Utils.Win32;
using GarroTia.Common.ViewModel;
using GarroTia.DirectoryInfoEx;
using GarroTia.RemotingClient;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Attributes;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Information;
using GarroTia.RemotingSharedLib.Business.OperatingSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.Transfer;
using GarroTia.RemotingSharedLib.Business.Transfer.RestoreResult;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.ShellExtensionHandler;
using GarroTia.Utils;
using GarroTia.Utils.Extensions.Core;
using GarroTia.Utils.IO;
using GarroTia.Utils.Threading;
using GarroTia.ViewModel.Common.AccessConfigurationModel;
using GarroTia.ViewModel.Common.AccountsModel;
using GarroTia.ViewModel.Common.ComputerPark;
using GarroTia.ViewModel.Common.ConfigurationModel;
using GarroTia.ViewModel.Common.EventsModel;
using GarroTia.ViewModel.Common.LicenceSummaryModel;
using GarroTia.ViewModel.Common.PlanningModel;
using GarroTia.ViewModel.Common.ReportsModel;
using GarroTia.ViewModel.Common.SaveSetModel;
using GarroTia.ViewModel.Common.StateModel;
using GarroTia.ViewModel.Common.TransferList;
using GarroTia.ViewModel.Common.TransfersModel;
using Linq = System.Linq.Enumerable;
using Strings = GarroTia.Localization.Strings;

namespace GarroTia.ViewModel.Common
{
    /// <summary>
    /// Holds the cross-view state and services for the main window; subclasses provide navigation
    /// targets, menus and the dashboard, and this class routes navigation through GotoView and all
    /// user prompts through the dialog service.
    /// </summary>
    public abstract class MainWindowViewModelBase : HolderWindowViewModel, IViewModelSelector
    {
        #region Fields

        /// <summary>
        /// Set by Init and used only to register the tray icon service, so it stays null until Init
        /// runs.
        /// </summary>
        private IUnityContainer _container;
        private GarroTiaCommandDelegate _helpCommand;
        private GarroTiaCommandDelegate _gotoWebCommand;
        private GarroTiaCommandDelegate _showDashboardCommand;
        private bool _isLoginOK;
        private bool _isRestarting;
        private INotifyIconService _notifyIconService;
        private bool _isWaiting;
        private TransfersBaseViewModel _currentTransfersViewModel;
        private GarroTiaCommandDelegate _showSearch;
        private GarroTiaCommandDelegate _showAccessMode;
        private SaveSets _saveSets;
        protected RetryViewModel _retryViewModel;
        protected LoginViewModelBase _loginViewModel;
        protected ShellExtensionListener _shellListener;
        /// <summary>
        /// Stays false until the first completed synchronisation or settings update; until then a
        /// tray double-click does nothing.
        /// </summary>
        private bool _canShow;
        /// <summary>
        /// Base help address; when preferences give no help URL, HelpUrl appends the two-letter UI
        /// language code to it.
        /// </summary>
        private const string DefaultHelpUrl = "http://help.example/";
        private ImageSource _productLogo;
        /// <summary>
        /// Raised by CheckLicence just before the licence prompt opens, so the bound view can close
        /// the splash screen first.
        /// </summary>
        private bool _isMustCloseSplashScreen;
        private bool _isRetrying;
        private string _waitingText;
        private bool _isLicenceOk;
        private string _editorName;
        private bool _BmrSaveSetAllowed;
        /// <summary>
        /// Backing field for IsRestrictedAccess; the TransfersViewModel setter also reads it to
        /// decide whether to change the access list.
        /// </summary>
        private bool _isRestricted;
        private bool _showAdministrationMode;
        /// <summary>
        /// Null until IsRestrictedAccess is first set; ShowAdvancedMenu handles the null case by
        /// going on the version alone.
        /// </summary>
        private UserProfileAccessList _userAccessList;
        #endregion

        #region Events

        /// <summary>
        /// Handlers set IsShown on the ShowAppArg; ShowApp returns that flag, so it is false when
        /// no handler is attached.
        /// </summary>
        public event EventHandler<ShowAppArg> OnShowApp;
        /// <summary>
        /// CloseApp raises this on the application dispatcher for every close action, not only for
        /// exit.
        /// </summary>
        public event EventHandler<WindowCloseEventArgs> OnCloseAppEvent;

        #endregion

        #region abstract methods

        protected abstract bool AllowNetworkLocations { get; }
        protected abstract void RemotingClientInstance_onAuthenticationException(object sender, EventArgs e);
        public abstract void ShowTransfer(ProgressionViewModel progressionViewModel);
        public abstract void GotoDashboard();
        public abstract void GotoDiagnosticView();
        public abstract void ShowSaveSetWizard(RangeObservableCollection<ISelectionItem> selections);
        /// <summary>
        /// Subscribed in the constructor to every command the shell-extension listener reports; the
        /// listener delivers nothing until GotoFirstView starts it.
        /// </summary>
        protected abstract void ListenShellCommand(object sender, ShellEventArg e);
        public abstract void CheckForUpdateAutomatic();
 
        public abstract MenuItems SelectedMenuItem { get; set; }
        public abstract MainWindowMenu SelectedMenu { get; set; }
        public abstract void SelectMenuItem(MenuItems menuItem, MainWindowMenu menu);
        public abstract DashboardViewModelBase DashBoardViewModel { get; }
        public abstract bool IsSaveSetCreated { get; }

        protected abstract void ShowAccessView();

        /// <summary>
        /// ShowSearchView calls this each time the search command runs, so each search gets a new
        /// view model.
        /// </summary>
        protected abstract SearchViewModelBase CreateSearchViewModel();
        /// <summary>
        /// Supplies the CanExecute test for ShowSearchCommand.
        /// </summary>
        protected abstract bool CanSearch();
        #endregion


        #region Public methods

        public abstract VolumesViewModelBase CreateVolumesViewModel(IViewModelSelector modelSelector, RangeObservableCollection<ISelectionItem> selections, IRemotingSaveSet remotingSaveSet);
        public abstract AccountsViewModelBase CreateAccountsViewModel(IViewModelSelector modelSelector);
        public abstract SaveSetViewModelBase CreateSaveSetViewModel(long saveSetId, string saveSetName);
        public abstract ViewModelBase CreateSaveSetWizardViewModel(SaveSetType type, RangeObservableCollection<ISelectionItem> selections);

        public abstract void GotoDefaultView();

        #endregion
        /// <summary>
        /// Polls the server every 500 ms until PoolServer gives a non-null answer or waitTime runs
        /// out; with 120 seconds and constant null answers that is about 240 polls. No result is
        /// returned, so the caller goes on whether or not the server answered.
        /// </summary>
        private static void WaitForService(TimeSpan waitTime)
        {
            // Null means "no answer yet"; only null keeps the loop going, so a false answer ends
            // it too.
            bool? hasService;
            hasService = null;

            TimeSpan timespan = waitTime;
            DateTime endTime = DateTime.Now + timespan;

            while (!hasService.HasValue && DateTime.Now < endTime)
            {
                hasService = RemotingClient.RemotingClient.PoolServer();

                // Leaves before the sleep, so a positive answer costs no extra delay; a false
                // answer ends the loop only after one more 500 ms sleep.
                if (hasService == true)
                    break;

                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Reads the service name from the ServiceName app setting, first checks that an installed
        /// service has that display name, and counts Running or StartPending as started. Any
        /// exception while querying gives false, which makes Init restart the service.
        /// </summary>
        private bool ServiceIsStarted()
        {
            var serviceName = ConfigurationManager.AppSettings["ServiceName"];

            var controller = new ServiceController(serviceName);

            try
            {
                if (ServiceController.GetServices().Any(s => s.DisplayName == serviceName) == false)
                    return false;

                return controller.Status == ServiceControllerStatus.Running || controller.Status == ServiceControllerStatus.StartPending;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts a process without waiting for it; with needElevation on Vista or later the
        /// "runas" verb asks for elevation. Every start failure, a refused elevation prompt
        /// included, is swallowed, so callers cannot tell whether the launch worked.
        /// </summary>
        private void RunProcess(string fileName, string args, bool needElevation)
        {
            var info = new ProcessStartInfo();

            if (needElevation && ProcessLauncher.IsVistaOrAbove())
                info.Verb = "runas";

            info.FileName = fileName;
            info.Arguments = args;

            info.CreateNoWindow = true;
            // With shell execution, Windows shows its own error dialog when the file cannot be
            // started, because the catch below reports nothing.
            info.ErrorDialog = true;

            try
            {
                Process.Start(info);
            }
            catch { }
        }


        #region Constructor

        /// <summary>
        /// Logo errors are shown to the user, but failures while wiring the remoting clients are
        /// only logged, so later members that use RemotingClientInstance or _shellListener expect
        /// this block to have finished.
        /// </summary>
        protected MainWindowViewModelBase()
        {
            // Defaults to true; only CheckLicence sets it to false, when the prompt reports the
            // licence as finished.
            IsLicenceOk = true;

            // pour eviter d'avoir le chemin complet du logo dans les datas du theme
            string logoPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            // The logo is looked up next to the running executable; when the file is missing the
            // theme resource keyed "logo" is used, and that may be null.
            logoPath = Path.Combine(logoPath, "Images\\logo.png");
            try
            {
                if (File.Exists(logoPath))
                    ProductLogo = new BitmapImage(new Uri(logoPath));
                else
                    ProductLogo = Application.Current.TryFindResource("logo") as ImageSource;
            }
            catch (Exception exc)
            {
                GetService<IDialogService>().ShowError(exc, exc.Message);
            }

            try
            {
                // The display name comes from the registry with a fixed fallback; it later names
                // the shell listener, message titles, restart arguments and the exported
                // configuration file.
                ProductName = RegistryHelper.GetKeyValue("DisplayName", "GarroTia Pro");
                // A static property, so every command delegate routes through the most recently
                // constructed main view model.
                GarroTiaCommandDelegate.ViewModelSelector = this;
                // The "real" registration is used only to check whether the server is paused and
                // to disconnect on exit; everything else goes through the default client resolved
                // on the next line.
                RemotingClientRealInstance = GetService<IRemotingClient>("real");
                RemotingClientInstance = GetService<IRemotingClient>();
                RemotingClientInstance.onUIMessageEvent += RemotingClientOnUIMessageEvent;
                RemotingClientInstance.onRestartNeeded += RemotingClientInstance_onRestartNeeded;
                RemotingClientInstance.onNetworkShareCredentialsNeeded += RemotingClientInstance_onNetworkShareCredentialsNeeded;
                RemotingClientInstance.onUserValidationNeeded += RemotingClientInstance_onUserValidationNeeded;

                // Created here but not started; GotoFirstView starts it after the remoting client
                // is initialised.
                _shellListener = new ShellExtensionListener(ProductName);
                _shellListener.ShellCommand += ListenShellCommand;
            }
            catch (Exception e)
            {
                RemotingClient.RemotingClient.Log(e.Message);
                RemotingClient.RemotingClient.Log(e.StackTrace);
            }
        }

        #endregion

        #region properties

        public ImageSource ProductLogo
        {
            get { return _productLogo; }
            set
            {
                _productLogo = value;
                OnPropertyChanged("ProductLogo");
            }
        }

        /// <summary>
        /// Plain auto property with no change notification, so bindings do not see later changes.
        /// </summary>
        public string ProductName { get; set; }

        public bool IsLoginOK
        {
            get { return _isLoginOK; }
            set { SetProperty(ref _isLoginOK, value, "IsLoginOK"); }
        }

        public bool IsMustCloseSplashScreen
        {
            get { return _isMustCloseSplashScreen; }
            set { SetProperty(ref _isMustCloseSplashScreen, value, "IsMustCloseSplashScreen"); }
        }

        public bool IsRestarting
        {
            get { return _isRestarting; }
            set { SetProperty(ref _isRestarting, value, "IsRestarting"); }
        }

        public bool IsRetrying
        {
            get { return _isRetrying; }
            set { SetProperty(ref _isRetrying, value, "IsRetrying"); }
        }

        /// <summary>
        /// Returns null in this base; Retry works on the _retryViewModel field, which a subclass
        /// must assign.
        /// </summary>
        public virtual RetryViewModel RetryViewModel
        {
            get { return null; }
        }

        public bool ShowAllButtons
        {
            get { return SoftwareInfo.IsProVersion; }
        }

        /// <summary>
        /// Pro edition with no access list yet gives true; pro edition under restricted access
        /// gives false, because GetAccessList(true) leaves EnableConfigurationView unset; any
        /// non-pro edition gives false.
        /// </summary>
        public bool ShowAdvancedMenu
        {
            get
            {
                if (UserAccessList == null)
                {
                    return SoftwareInfo.IsProVersion;
                }

                return SoftwareInfo.IsProVersion && UserAccessList.EnableConfigurationView;
            }
        }

        /// <summary>
        /// Always true for non-pro editions; for pro it follows ShowAdvancedMenu.
        /// </summary>
        public bool ShowBrowseAndDeleteSnapshot
        {
            get { return SoftwareInfo.IsProVersion == false || ShowAdvancedMenu; }
        }

        public bool ExistWebClient
        {
            get { return SoftwareInfo.SoftwareConfig.ExistWebClient; }
        }

        public IList<ISelectionItem> Selections { get; set; }

        public IList<ISelectionItem> FilteredSelections { get; set; }

        public IRemotingClient RemotingClientInstance { get; set; }

        public IRemotingClient RemotingClientRealInstance { get; set; }

        #endregion

        #region Commands

        /// <summary>
        /// Created on first access and cached; the enum name passed in identifies the command, and
        /// Help runs on execute.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                if (_helpCommand == null)
                {
                    _helpCommand = new GarroTiaCommandDelegate(HistoryCommand.Help.ToString());
                    _helpCommand.ExecuteTargets += Help;
                }
                return _helpCommand;
            }
        }

        public ICommand GotoWebCommand
        {
            get
            {
                if (_gotoWebCommand == null)
                {
                    _gotoWebCommand = new GarroTiaCommandDelegate(HistoryCommand.GotoWeb.ToString());
                    _gotoWebCommand.ExecuteTargets += OpenWebInterface;
                }
                return _gotoWebCommand;
            }
        }

        public ICommand ShowDashBoardCommand
        {
            get
            {
                if (_showDashboardCommand == null)
                {
                    _showDashboardCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowDashBoard.ToString());
                    // Enabled once a save set exists, or at any time in non-pro editions.
                    _showDashboardCommand.CanExecuteTargets += () => IsSaveSetCreated || !SoftwareInfo.IsProVersion;
                    _showDashboardCommand.ExecuteTargets += GotoDashboard;
                }
                return _showDashboardCommand;
            }
        }

        public ICommand ShowSearchCommand
        {
            get
            {
                if (_showSearch == null)
                {
                    _showSearch = new GarroTiaCommandDelegate(HistoryCommand.Search.ToString());
                    _showSearch.ExecuteTargets += ShowSearchView;
                    // Availability is decided by the subclass's CanSearch.
                    _showSearch.CanExecuteTargets += CanSearch;
                }
                return _showSearch;
            }
        }

        public ICommand ShowAccessCommand
        {
            get
            {
                if (_showAccessMode == null)
                {
                    _showAccessMode = new GarroTiaCommandDelegate(HistoryCommand.ShowAccess.ToString());
                    _showAccessMode.ExecuteTargets += ShowAccessView;
                }
                return _showAccessMode;
            }
        }



        #endregion

        #region methodes

        /// <summary>
        /// Refuses to exit only when the real client reports the server as paused; if that query
        /// throws, exit is allowed.
        /// </summary>
        protected bool CanExitApplication()
        {
            try
            {
                if (RemotingClientRealInstance != null && RemotingClientRealInstance.IsServerPaused)
                    return false;
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Uses the preference when it is set; otherwise, for example with a French UI, it is
        /// DefaultHelpUrl followed by "fr".
        /// </summary>
        private string HelpUrl
        {
            get
            {
                string helpUrl = RemotingClientInstance.ApplicationPreferences.Local.HelpUrl;
                if (string.IsNullOrEmpty(helpUrl))
                    helpUrl = string.Format("{0}{1}", DefaultHelpUrl, LanguageHelper.Current.TwoLetterISOLanguageName);

                return helpUrl;
            }
        }

        public void Help()
        {
            GotoWeb(HelpUrl);
        }

        /// <summary>
        /// Falls back to the user's web-client workspace address when no web URL is set in the
        /// preferences.
        /// </summary>
        public void OpenWebInterface()
        {
            string webUri = RemotingClientInstance.ApplicationPreferences.Local.WebUrl;
            if (string.IsNullOrEmpty(webUri))
                webUri = GetWorkspaceUri(null);

            GotoWeb(webUri);
        }

        public virtual void DisplayReinstallWizard()
        {
            
        }

        /// <summary>
        /// Initialises the client before starting the shell listener and only then sets IsLoginOK,
        /// so a failure leaves the login flag false. A computer-verification failure queues the
        /// message and the exit on the dispatcher; any other exception propagates to the caller.
        /// </summary>
        public virtual void GotoFirstView()
        {
            try
            {
                RemotingClientInstance.InitRemotingClient();
                _shellListener.Start();
                IsLoginOK = true;
            }
            catch (ComputerVerificationException)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OpenMessageBox(Strings.account_msgNotReconizeTitle, Strings.account_msgDeletedComputer, true);
                    CloseApp(WindowCloseAction.ExitApplication);
                }));

            }
        }

        public virtual void ShowSaveSet(SaveSetViewModelBase saveSet)
        {
            
        }

        /// <summary>
        /// Opens the URL with the shell's default handler; if that throws, it retries with Internet
        /// Explorer, and an exception from that second attempt propagates.
        /// </summary>
        private void GotoWeb(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch
            {
                // Cas des postes AD qui ne démarrent pas sans agent
                Process.Start(new ProcessStartInfo("IExplore.exe", url));
            }
        }

        /// <summary>
        /// Resolves relative to the user's base URI: with a relative path, "workspace/W/" is added
        /// and then the path; without one, "webclient/workspace/W/", where W is the user's
        /// workspace. Standard Uri resolution replaces the last segment of a base URI that lacks a
        /// trailing slash.
        /// </summary>
        private string GetWorkspaceUri(string relativePath)
        {
            var preferences = RemotingClientInstance.ApplicationPreferences;
            var uri = new Uri(preferences.Local.UserURI);
            if (!string.IsNullOrEmpty(relativePath))
            {
                uri = new Uri(uri, string.Format("workspace/{0}/", preferences.Local.UserWorkspace));
                uri = new Uri(uri, relativePath);
            }
            else
            {
                uri = new Uri(uri, string.Format("webclient/workspace/{0}/", preferences.Local.UserWorkspace));
            }
            return uri.AbsoluteUri;
        }

        /// <summary>
        /// Plain OK message with no action and no timeout, shown as a normal message type.
        /// </summary>
        public void ShowMessage(string title, string message)
        {
            ShowMessage(title, message, null, null);
        }

        /// <summary>
        /// affiche un message ok avec un bouton ok
        /// </summary>
        public void ShowMessage(string title, string message, Action okAction, TimeSpan? timeout)
        {
            ShowMessage(title, message, okAction, timeout, MessageType.Message);
        }

        /// <summary>
        /// affiche un message ok avec un bouton ok
        /// </summary>
        public virtual void ShowMessage(string title, string message, Action okAction, TimeSpan? timeout, MessageType type)
        {
            BasicMessageBoxViewModel basicMessageBoxViewModel = BasicMessageBoxViewModel
                .Create()
                .SetButtons(MessageBoxButton.OK)
                .SetTitle(title)
                .SetText(message)
                .SetTimeout(timeout)
                .SetMessageType(type)
                .AddAction(MessageBoxResult.OK, okAction);

            GetService<IDialogService>().Show(basicMessageBoxViewModel);
        }

        /// <summary>
        /// Yes/No prompt; the switch maps the WPF result onto the application's enum, and any
        /// unlisted result, such as None from a dialog closed without a button, counts as Cancel.
        /// </summary>
        public virtual MessageBoxReturnType OpenMessageBox(string title, string message, MessageType type)
        {
            var dialogViewModel = BasicMessageBoxViewModel.Create()
                .SetButtons(MessageBoxButton.YesNo)
                .SetTitle(title)
                .SetText(message)
                .SetMessageType(type);

            // The result is read as soon as Show returns, so the mapping below depends on Show
            // returning only after the dialog is closed.
            GetService<IDialogService>().Show(dialogViewModel);
            switch (dialogViewModel.Result)
            {
                case MessageBoxResult.Cancel:
                    return MessageBoxReturnType.Cancel;
                case MessageBoxResult.No:
                    return MessageBoxReturnType.No;
                case MessageBoxResult.OK:
                    return MessageBoxReturnType.Ok;
                case MessageBoxResult.Yes:
                    return MessageBoxReturnType.Yes;
                default:
                    return MessageBoxReturnType.Cancel;
            }
        }

        /// <summary>
        /// isOkOption true shows only OK, false shows OK and Cancel; results map as in the Yes/No
        /// overload, with unknown results counting as Cancel.
        /// </summary>
        protected virtual MessageBoxReturnType OpenMessageBox(string title, string message, bool isOkOption, TimeSpan? timeout)
        {
            var dialogViewModel = BasicMessageBoxViewModel.Create()
                .SetButtons(isOkOption ? MessageBoxButton.OK : MessageBoxButton.OKCancel)
                .SetTitle(title)
                .SetText(message)
                .SetTimeout(timeout);

            GetService<IDialogService>().Show(dialogViewModel);
            switch (dialogViewModel.Result)
            {
                case MessageBoxResult.Cancel:
                    return MessageBoxReturnType.Cancel;
                case MessageBoxResult.No:
                    return MessageBoxReturnType.No;
                case MessageBoxResult.OK:
                    return MessageBoxReturnType.Ok;
                case MessageBoxResult.Yes:
                    return MessageBoxReturnType.Yes;
                default:
                    return MessageBoxReturnType.Cancel;
            }
        }

        public MessageBoxReturnType OpenMessageBox(string title, string message, bool isOkOption)
        {
            return OpenMessageBox(title, message, isOkOption, null);
        }

        /// <summary>
        /// The two-argument form gives an OK/Cancel box with no timeout.
        /// </summary>
        public MessageBoxReturnType OpenMessageBox(string title, string message)
        {
            return OpenMessageBox(title, message, false, null);
        }

        /// <summary>
        /// The base shows nothing and reports Ok; subclasses override it to prompt for the
        /// password.
        /// </summary>
        public virtual MessageBoxReturnType OpenPasswordChangeBox(string title, string user)
        {
            return MessageBoxReturnType.Ok;
        }

        /// <summary>
        /// Keeps reopening the folder dialog until the user cancels or picks an acceptable folder.
        /// Cancel returns the original currentPath, not null or empty. A folder is rejected when
        /// the path is empty, when its server-reported state lacks bit 64, or when it is a network
        /// path and canSelectNetworkLocation is false. Each rejection shows a warning and reopens
        /// the dialog starting from the rejected path.
        /// </summary>
        public async Task<string> OpenSelectFolderBoxAsync(string currentPath, string saveSetName, bool canSelectNetworkLocation = false, string title = null, string caption = null)
        {
            var folderDialogService = GetService<IFolderDialogService>();

            string path = currentPath;
            while (true)
            {
                // Both false and null count as cancel.
                if (folderDialogService.Show(ref path, title, caption, Environment.SpecialFolder.Desktop, true, true, null) != true)
                {
                    path = currentPath;
                    break;
                }

                bool validPath = true;
                if (string.IsNullOrEmpty(path))
                {
                    validPath = false;
                }
                else
                {
                    // The folder query runs on a worker task, so the UI thread is not blocked
                    // while the server answers.
                    var dir = await Task.Factory.StartNew(() => RemotingClientInstance.GetFolderInfo(path));
                    // Only the bit test decides here: a state of 65 passes, while 1 or 0 fails.
                    if (((int)dir.FileSystemState & 64) != 64)
                    {
                        validPath = false;
                    }
                }
                
                if (!validPath)
                {
                    GetService<IDialogService>().ShowMessage(Strings.invalid_folder_location, Strings.invalid_folder_location_title, MessageBoxButton.OK, MessageType.Warning);
                    continue;
                }
                if (!canSelectNetworkLocation && IOHelper.IsNetworkPath(path))
                {
                    GetService<IDialogService>().ShowMessage(Strings.temppath_must_be_local, Strings.temppath_error_title, MessageBoxButton.OK, MessageType.Warning);
                    continue;
                }
                break;
            }

            return path;
        }

        public virtual string OpenSelectFileBox(string currentPath)
        {
            return OpenSelectFileBox(currentPath, null);
        }

        /// <summary>
        /// Starts with an empty path and ignores the dialog's return value, so an empty result
        /// means nothing was chosen; ImportConfigurationTemplate relies on that.
        /// </summary>
        public virtual string OpenSelectFileBox(string currentPath, string title)
        {
            var fileDialogService = GetService<IFileDialogService>();

            string path = string.Empty;
            fileDialogService.ShowOpen(ref path, "(*.dat)|*.dat", 0, title);
            return path;
        }

        /// <summary>
        /// Returns the filled view model only when the dialog result is true; cancel or a null
        /// result gives null.
        /// </summary>
        public SelectComputerViewModel OpenSelectComputerBox()
        {
            var viewmodel = new SelectComputerViewModel(this);
            var b = GetService<IDialogService>().Show(viewmodel);
            return (true == b) ? viewmodel : null;
        }

        public bool ShowApp(bool showRestrictedAccessPopup)
        {
            var onShowAppArgs = new ShowAppArg();
            onShowAppArgs.ShowRestrictedAccessPopup = showRestrictedAccessPopup;
            OnShowApp?.Invoke(this, onShowAppArgs);
            return onShowAppArgs.IsShown;
        }

        /// <summary>
        /// Works on the tray service built in InitNotifyIconService, so it must not be called
        /// before Init has run.
        /// </summary>
        public void ShowTrayIconAnimation(OperationType operationType, bool stopAnimation)
        {
            if (stopAnimation)
            {
                _notifyIconService.StopAnimation();
                return;
            }

            _notifyIconService.TrayIconAnimate(operationType);
        }

        public void UpdateTrayIcon(bool connected)
        {
            _notifyIconService.UpdateTrayIcon(connected);
        }

        public void StopRetrying()
        {
            IsRetrying = false;
        }

        /// <summary>
        /// Pushes a nested dispatcher frame that a Background-priority callback ends, so all queued
        /// work of higher priority, such as rendering, runs first; this lets the waiting text
        /// appear before the caller's blocking work goes on.
        /// </summary>
        private static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(
                arg => { ((DispatcherFrame) arg).Continue = false; }), frame);
            Dispatcher.PushFrame(frame);
        }

        public void Wait(string text)
        {
            WaitingText = text;
            IsWaiting = true;
            DoEvents();
        }

        public string WaitingText
        {
            get { return _waitingText; }
            set
            {
                _waitingText = value;
                OnPropertyChanged("WaitingText");
            }
        }

        public bool IsWaiting
        {
            get { return _isWaiting; }
            set
            {
                _isWaiting = value;
                OnPropertyChanged("IsWaiting");
            }
        }

        public void StopWaiting()
        {
            IsWaiting = false;
        }

        /// <summary>
        /// Constant true for every instance.
        /// </summary>
        public static bool ShowMainWindowTitle { get { return true; } }

        #endregion

        /// <summary>
        /// Null until LoadSaveSets runs after a synchronisation, a settings update or an import.
        /// </summary>
        public SaveSets SaveSetList
        {
            get { return _saveSets; }
        }

        #region IViewModelSelector Members

        /// <summary>
        /// The enum value is sent as the numeric FAQ code under the "transaction" type.
        /// </summary>
        public void OpenFaqUrl(FileState transactionState)
        {
            OpenFaq("transaction", (int)transactionState);
        }

        public void OpenFaqUrl(ReportResult reportResult)
        {
            OpenFaq("result", (int)reportResult);
        }

        /// <summary>
        /// The GUID goes into the fragment after "/report/#/", appended to the user's base URI.
        /// </summary>
        public void OpenReport(string reportGuid)
        {
            var url = string.Format("{0}/report/#/{1}", RemotingClientInstance.ApplicationPreferences.Local.UserURI, reportGuid);
            GotoWeb(url);
        }

        /// <summary>
        /// Adds type and code query parameters to the FAQ address from preferences; the code uses
        /// invariant formatting, so it stays plain digits in every UI culture.
        /// </summary>
        private void OpenFaq(string type, int code)
        {
            var uriBuilder = new UriBuilderEx(FaqpUrl);
            uriBuilder.QueryParameters.Add("type", type);
            uriBuilder.QueryParameters.Add("code", code.ToString(CultureInfo.InvariantCulture));

            GotoWeb(uriBuilder.Uri.ToString());
        }

        private string FaqpUrl
        {
            get { return RemotingClientInstance.ApplicationPreferences.Local.FaqUrl; }
        }
        #endregion

        #region Event Methods
        /// <summary>
        /// Remoting events can arrive off the UI thread, so handling is moved onto the application
        /// dispatcher before any dialog opens.
        /// </summary>
        protected void RemotingClientOnUIMessageEvent(MessageEventArgs e)
        {
            Application.Current.Dispatcher.InvokeIfNeeded(() => ProcessMessageEvent(e));
        }

        /// <summary>
        /// The message's OK action is RestartServer, which launches the service launcher and exits
        /// the app.
        /// </summary>
        protected void RemotingClientInstance_onRestartNeeded(object sender, EventArgs e)
        {
            IsRestarting = true;
            ShowMessage("", Strings.error_appRestart, RestartServer, null);
        }

        private void RemotingClientInstance_onNetworkShareCredentialsNeeded(object sender, NetworkShareCredentialsNeededEventArgs e)
        {
            Application.Current.Dispatcher.InvokeIfNeeded(() => OnNetworkShareCredentialsNeeded(e));
        }

        private void RemotingClientInstance_onUserValidationNeeded(object sender, UserValidationNeededEventArgs e)
        {
            // Unlike the other handlers, this uses a synchronous Invoke at Background priority, so
            // the raising thread waits until OnUserValidationNeeded returns.
            Application.Current.Dispatcher.Invoke(() => OnUserValidationNeeded(e), DispatcherPriority.Background);
        }

        protected virtual void OnNetworkShareCredentialsNeeded(NetworkShareCredentialsNeededEventArgs e)
        {
            
        }

        protected virtual void OnUserValidationNeeded(UserValidationNeededEventArgs e)
        {
            
        }
        #endregion event Methods

        /// <summary>
        /// Only ExitApplication disposes the tray icon and shell listener, unsubscribes the
        /// settings-update handler and disconnects the real client, and errors there are ignored.
        /// Every close action then notifies the current view and raises OnCloseAppEvent on the
        /// dispatcher.
        /// </summary>
        public void CloseApp(WindowCloseAction closeAction)
        {
            if (closeAction == WindowCloseAction.ExitApplication)
            {
                if (_notifyIconService != null)
                    _notifyIconService.Dispose();

                if (_shellListener != null)
                    _shellListener.Dispose();

                try
                {
                    RemotingClientInstance.onBreadUpdated -= RemotingClientInstance_onBreadUpdate;
                    RemotingClientRealInstance.Disconnect();
                }
                catch { }

            }

            if (CurrentViewModel != null)
                CurrentViewModel.OnExit();

            if (OnCloseAppEvent != null)
            {
                Application.Current.Dispatcher.InvokeIfNeeded(() => OnCloseAppEvent.Invoke(this, new WindowCloseEventArgs { CloseAction = closeAction }));

            }
        }

        /// <summary>
        /// Permet de savoir so on a des transfers en cours ou en attente
        /// </summary>
        public bool CheckActiveOrPendingTransfer()
        {
            try
            {
                // A RemotingException raises the restart-needed event, which leads to
                // RestartServer; any failure makes the method report no transfers.
                return RemotingClientInstance.CheckActiveOrPendingTransfer();
            }
            catch (Exception e)
            {
                if (e is RemotingException)
                    RemotingClientInstance.RaiseOnRestartNeeded();
            }

            return false;
        }

        /// <summary>
        /// permet de recuperer la premiere SaveSetElement de la liste de SaveSet
        /// </summary>
        public virtual SaveSetElement FirstSaveSetElement
        {
            get
            {
                // Requests the save set list and skips the entry whose name equals the fixed
                // identifier compared here; it returns null when no other entry exists.
                return RemotingClientInstance.GetSaveSets(true).FirstOrDefault( s => s.Name != "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}");
            }
        }

        public virtual TransfersBaseViewModel TransfersViewModel
        {
            get
            {
                return _currentTransfersViewModel;
            }
            set
            {
                // Computed before the assignment: true only when the transfers view is on screen
                // and the transfers view model is being cleared.
                bool goDashboard = CurrentViewModel == _currentTransfersViewModel && value == null;
                // The body runs only when SetProperty reports a change; both TransfersViewModel
                // and TransferInProgress are notified.
                if (SetProperty(ref _currentTransfersViewModel, value, "TransfersViewModel", "TransferInProgress"))
                {
                    if (goDashboard)
                    {
                        // Reads SaveSetList, so LoadSaveSets must have run; with no save sets the
                        // user is sent to the creation wizard instead of the dashboard.
                        if (SaveSetList.Count == 0)
                        {
                            ShowSaveSetWizard(null);
                        }
                        else
                        {
                            GotoDashboard();
                        }
                    }

                    // Under restricted pro access, the backup list view is open only during a
                    // backup transfer and the restore view only during a restore transfer; both
                    // close again when the transfer is cleared.
                    if (_isRestricted && SoftwareInfo.IsProVersion)
                    {
                        UserAccessList.EnableSaveSetBackupListView = _currentTransfersViewModel != null && _currentTransfersViewModel.OperationType == OperationType.Backup;
                        UserAccessList.EnableRestoreView = _currentTransfersViewModel != null && _currentTransfersViewModel.OperationType == OperationType.Restore;
                        OnPropertyChanged("UserAccessList");
                    }
                }
            }
        }
        
        public virtual bool TransferInProgress
        {
            get { return TransfersViewModel != null && TransfersViewModel.InProgress; }
        }

        public virtual string SaveSetNameInTransfer
        {
            get {
                // Empty string when there is no transfers view model or no current transfer.
                return TransfersViewModel != null && TransfersViewModel.CurrentTransfer != null ? TransfersViewModel.CurrentTransfer.SaveSetName : string.Empty; 
            }
        }

        #region Software license properties

        public bool IsLicenceOk
        {
            get
            {
                return _isLicenceOk;
            }
            set
            {
                SetProperty(ref _isLicenceOk, value, "IsLicenceOk");
            }
        }

        #endregion

        /// <summary>
        /// Always shown as a warning with a single OK button, whatever the event's type.
        /// </summary>
        private void ShowError(MessageEventArgs e)
        {
            ServiceLocator.Current.GetInstance<IDialogService>().ShowMessage(e.Message, e.Title, MessageBoxButton.OK, MessageType.Warning);
        }

        /// <summary>
        /// An empty title is replaced by the product name before dispatch. Battery-cancel and
        /// shutdown-warning dialogs are queued with BeginInvoke, so this method returns before they
        /// show; message types not listed are ignored.
        /// </summary>
        private void ProcessMessageEvent(MessageEventArgs messageEventArgs)
        {
            if (string.IsNullOrEmpty(messageEventArgs.Title))
                messageEventArgs.Title = ProductName;

            switch (messageEventArgs.MessageType)
            {
                case MessageEventType.CanceledByBattery:
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ServiceLocator.Current.GetInstance<IDialogService>().ShowMessage(Strings.cant_launch_task_whileOnBattery, Strings.cant_launch_task_whileOnBattery_title, MessageBoxButton.OK, MessageType.Warning);
                    }));
                    break;

                case MessageEventType.ShutdownWarning:
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var shutdownViewModel = new ShutdownViewModel();
                        // Confirming shuts the computer down through the server and exits the app;
                        // any other result aborts the shutdown.
                        if (true == GetService<IDialogService>().Show(shutdownViewModel))
                        {
                            RemotingClientInstance.ShutdownNow();
                            CloseApp(WindowCloseAction.ExitApplication);
                        }
                        else
                        {
                            RemotingClientInstance.ShutdownAbort();
                        }
                    }));
                    break;

                case MessageEventType.Warning:
                    ShowError(messageEventArgs);
                    break;

                case MessageEventType.Error:
                    ShowError(messageEventArgs);
                    break;

                // Another instance is running, so the message is shown and this instance exits.
                case MessageEventType.AlreadyRunning:
                    {
                        ShowError(messageEventArgs);
                        CloseApp(WindowCloseAction.ExitApplication);
                    }
                    break;

                case MessageEventType.ShutdownReboot:
                    {
                        // The message text carries the process id to wait for; text that is not a
                        // number makes int.Parse throw out of this handler.
                        int processId = int.Parse(messageEventArgs.Message);
                        RestartAfterUpdate(processId);
                    }
                    break;

                case MessageEventType.Impossible:
                    // The twenty-second argument is passed to the dialog as a timeout.
                    ServiceLocator.Current.GetInstance<IDialogService>().ShowMessage(messageEventArgs.Message, Strings.title_operationUnpossible, MessageBoxButton.OK, MessageType.Information,
                        MessageBoxResult.OK, TimeSpan.FromSeconds(20));
                    break;

                case MessageEventType.StopAndDestroySaveSetSnapshots:
                    // on doit faire l'update de l'interface pour que les boutons de Backup browsing soit correctement disable.
                    SaveSetList.UpdateSaveSetsStatus(false);
                    break;
            }
        }

        /// <summary>
        /// Ignored until _canShow is set; configuration is synchronised only when the Windows
        /// service is running, and the window is then shown with the restricted-access popup
        /// allowed.
        /// </summary>
        private void TrayNotify_DoubleClick(object sender, EventArgs e)
        {
            if (!_canShow)
                return;

            if (ServiceIsStarted())
                RemotingClientInstance.SynchronizeConfiguration();

            ShowApp(true);
        }

        /// <summary>
        /// A paused server blocks the exit and shows an explanation instead.
        /// </summary>
        private void mnuExit_Click(object sender, EventArgs e)
        {
            if (CanExitApplication())
                CloseApp(WindowCloseAction.ExitApplication);
            else
                ShowMessage("", Strings.application_closewithpause);
        }

        private void mnuHelp_Click(object sender, EventArgs e)
        {
            if (HelpCommand == null)
                return;

            // The CanExecute result is not checked, so Help runs in any case.
            HelpCommand.CanExecute(true);
            HelpCommand.Execute(null);
        }

        private void TrayMouseMove(object sender, EventArgs e)
        {
            _notifyIconService.ShowBalloonTipMouseMove(new MessageEventArgs(ProductName, ""), this);
        }

        /// <summary>
        /// Display panel with a retryViewModel
        /// </summary>
        /// <param name="retryCommand"></param>
        public virtual void Retry(ICommand retryCommand)
        {
            IsRetrying = true;
            _retryViewModel.RetryCommand = retryCommand;
        }

        public void Authenticate()
        {
            AuthenticateSilently();
        }

        /// <summary>
        /// Skipped for pro editions and when the configuration turns the check off. The remaining
        /// time is counted in whole days (TimeSpan.Days truncates), so 10.5 days left gives 10 and
        /// the prompt opens, while 31 or more days skip it. When the prompt reports the licence
        /// finished, the app exits only if it ended more than 30 days ago: -31 gives -1 and exits,
        /// while -30 gives 0 and stays open.
        /// </summary>
        public void CheckLicence()
        {
            try
            {
                if (SoftwareInfo.IsProVersion || !SoftwareInfo.SoftwareConfig.CheckLicence)
                    return;

                var endDate = RemotingClientInstance.UserInfo.Subscription.SubscriptionEndDate;
                var t = endDate.Subtract(DateTime.Now);
                var displayDays = t.Days;
                if (displayDays > 30)
                    return;

                IsMustCloseSplashScreen = true;
                var promptLicenceViewModel = new PromptLicenceViewModel(this, displayDays);

                GetService<IDialogService>().Show(promptLicenceViewModel);
                if (promptLicenceViewModel.State == LicenceState.LICENCE_FINISHED)
                {
                    IsLicenceOk = false;

                    if (displayDays + 30 < 0)
                    {
                        CloseApp(WindowCloseAction.ExitApplication);
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are shown later on the dispatcher instead of inside the check.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    GetService<IDialogService>().ShowError(exception);
                }));

            }
        }

        /// <summary>
        /// A false result sends the user to the login view. Each failure kind gets its own outcome:
        /// a bad password shows a message, maintenance exits at once, a suspended account or
        /// unrecognised computer exits after a message, lost communication opens the retry panel,
        /// and anything else shows the error and exits.
        /// </summary>
        protected void AuthenticateSilently()
        {
            try
            {
                if (_loginViewModel.AuthenticateSilently() == false)
                    GotoLoginView();
            }
            catch (AuthenticationException)
            {
                ShowMessage(Strings.login_identify, Strings.login_badPassword);
            }
            catch (MaintenanceException)
            {
                CloseApp(WindowCloseAction.ExitApplication);
            }
            catch (SuspendedAccountException)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowMessage(Strings.login_identify, Strings.login_suspended_account, () => CloseApp(WindowCloseAction.ExitApplication), null);
                }));

            }
            catch (ComputerVerificationException)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OpenMessageBox(Strings.account_msgNotReconizeTitle, Strings.account_msgDeletedComputer, true);
                    CloseApp(WindowCloseAction.ExitApplication);
                }));

            }
            catch (CommunicationLostException)
            {
                // The retry command calls this same method again, so each retry repeats the full
                // silent authentication.
                var action = new GarroTiaCommandDelegate();
                action.ExecuteTargets += AuthenticateSilently;
                Retry(action);
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    GetService<IDialogService>().ShowError(ex);
                    CloseApp(WindowCloseAction.ExitApplication);
                }));

            }
        }
        
        /// <summary>
        /// Initializes the specified container.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <returns>false if the Aos service is not started, true otherwise.</returns>
        public bool Init(IUnityContainer container)
        {
            _container = container;

            bool startedService = false;

            if (ViewModelCore.IsInDesignMode == false)
                startedService = ServiceIsStarted();

            if (startedService == false)
            {
                RestartServer();
                return false;
            }

            WaitForService(TimeSpan.FromSeconds(120));

            RemotingClientInstance.Connect();
            SoftwareInfo.SoftwareConfig = RemotingClientInstance.GetSoftwareConfiguration();
            RemotingClientInstance.ProductName = ProductName;
            RemotingClientInstance.onSynchronisation += RemotingClientInstance_onSynchronisation;
            RemotingClientInstance.onBreadUpdated += RemotingClientInstance_onBreadUpdate;

            InitNotifyIconService();
            return true;
        }

        /// <summary>
        /// Non-pro editions choose an editor-specific icon set by the position of the lowercased
        /// EditorName in ThemeData.Editors: position 0 takes the first set, 1 the second. Any other
        /// position, pro editions and a service already built all use the generic set, which also
        /// has sync and disconnected icons. Tray events are wired only outside design mode, and the
        /// instance is registered in the container so other code resolves the same service.
        /// </summary>
        private void InitNotifyIconService()
        {
            if (!SoftwareInfo.IsProVersion)
            {
                switch (ThemeData.Editors.ToList().IndexOf(EditorName.ToLower()))
                {
                    case 0:
                        _notifyIconService = new NotifyIconService(
                            ThemeData.TeldazoImages.ApplicationIcon,
                            ThemeData.TeldazoImages.BackupAnimationIcons,
                            ThemeData.TeldazoImages.RestoreAnimationIcons);
                        break;

                    case 1:
                        _notifyIconService = new NotifyIconService(
                            ThemeData.DorrerelImages.ApplicationIcon,
                            ThemeData.DorrerelImages.BackupAnimationIcons,
                            ThemeData.DorrerelImages.RestoreAnimationIcons);
                        break;
                }
            }

            if (_notifyIconService == null)
            {
                _notifyIconService = new NotifyIconService(
                    ThemeData.Images.ApplicationIcon,
                    ThemeData.Images.BackupAnimationIcons,
                    ThemeData.Images.RestoreAnimationIcons,
                    ThemeData.Images.SyncAnimationIcons,
                    ThemeData.Images.DisconnectedApplicationIcon);
            }

            if (ViewModelCore.IsInDesignMode == false)
            {
                _notifyIconService.Open += TrayNotify_DoubleClick;
                _notifyIconService.Help += mnuHelp_Click;
                _notifyIconService.Quit += mnuExit_Click;
                _notifyIconService.MouseMove += TrayMouseMove;
            }

            _container.RegisterInstance<INotifyIconService>(_notifyIconService);
        }

        /// <summary>
        /// Read lazily from the registry's Publisher value with a fixed fallback; assigning null or
        /// empty makes the next read go to the registry again.
        /// </summary>
        public string EditorName
        {
            get
            {
                if (string.IsNullOrEmpty(_editorName))
                {
                    _editorName = RegistryHelper.GetKeyValue("Publisher", "Raltezo");
                }
                return _editorName;
            }
            set
            {
                _editorName = value;
            }
        }

        /// <summary>
        /// On the first completed synchronisation it reloads preferences, language and save sets,
        /// then unsubscribes itself, so this runs once, and allows the tray to show the window.
        /// </summary>
        private void RemotingClientInstance_onSynchronisation(object sender, SynchronisationEventArgs e)
        {
            if (e.Completed)
            {
                RemotingClientInstance.ReloadApplicationPreferences();

                LanguageHelper.SetLanguageFromRegistry(true);

                LoadSaveSets();

                RemotingClientInstance.onSynchronisation -= RemotingClientInstance_onSynchronisation;
                _canShow = true;
            }
        }

        private void RemotingClientInstance_onBreadUpdate(object sender, BreadUpdatedEventArgs e)
        {
            Application.Current.Dispatcher.InvokeIfNeeded(() => OnBreadUpdate(e));
        }

        /// <summary>
        /// Does the same reload as the first synchronisation but stays subscribed and also
        /// refreshes the dashboard. When the profile's restricted flag differs from the current
        /// one, for example false here and true in the profile, setting IsRestrictedAccess rebuilds
        /// the access list, administration mode follows it and the dashboard opens.
        /// </summary>
        protected virtual void OnBreadUpdate(BreadUpdatedEventArgs e)
        {
            if (e.Updated)
            {
                RemotingClientInstance.ReloadApplicationPreferences();
                LanguageHelper.SetLanguageFromRegistry(true);
                LoadSaveSets();
                DashBoardViewModel?.Refresh();
                _canShow = true;

                if (RemotingClientInstance.UserInfo?.UserProfile != null && IsRestrictedAccess != RemotingClientInstance.UserInfo.UserProfile.IsRestrictedAccess)
                {
                    IsRestrictedAccess = RemotingClientInstance.UserInfo.UserProfile.IsRestrictedAccess;
                    ShowAdministrationMode = IsRestrictedAccess;

                    // active le menu dashboad
                    GotoDashboard();
                }
            }
        }

        /// <summary>
        /// Replaces the whole collection each time instead of updating it, so bindings on
        /// SaveSetList rebind through the property notification.
        /// </summary>
        protected virtual void LoadSaveSets()
        {
            _saveSets = new SaveSets(this, true);
            OnPropertyChanged("SaveSetList");
        }

        /// <summary>
        /// Looked up next to this assembly, while ApplicationPath points to the entry executable;
        /// the two can be in different folders.
        /// </summary>
        protected string LauncherPath
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GarraLia.ServiceLauncher.exe");
            }
        }

        protected string ApplicationPath
        {
            get
            {
                return Assembly.GetEntryAssembly().Location;
            }
        }

        /// <summary>
        /// Launches the service launcher elevated, with arguments shaped like /s:"service" /c:"app
        /// path" /p:"product", then exits at once without waiting for it.
        /// </summary>
        public virtual void RestartServer()
        {
            string serviceName = ConfigurationManager.AppSettings["ServiceName"];
            string args = string.Format("/s:\"{0}\" /c:\"{1}\" /p:\"{2}\"", serviceName, ApplicationPath, ProductName);
            RunProcess(LauncherPath, args, true);
            CloseApp(WindowCloseAction.ExitApplication);
        }

        /// <summary>
        /// Copies the launcher into the server's temporary folder under a new name, overwriting any
        /// earlier copy, and runs it unelevated with /w: and the process id plus /c: and the app
        /// path. Copy and launch failures are ignored, and the app exits in every case.
        /// </summary>
        private void RestartAfterUpdate(int processId)
        {
            try
            {
                string appPath = Path.Combine(RemotingClientInstance.ApplicationPreferences.Server.TempFolder, "GarraLia.RestartLauncher.exe");
                try
                {
                    File.Copy(LauncherPath, appPath, true);
                }
                catch { }

                string args = string.Format("/w:{0} /c:\"{1}\"", processId, ApplicationPath);
                RunProcess(appPath, args, false);
            }
            catch { }

            CloseApp(WindowCloseAction.ExitApplication);
        }

        public virtual void GotoView(ViewModelBase viewModel, MenuItems menuItem)
        {
            GotoView(viewModel, menuItem, MainWindowMenu.None);
        }

        public virtual void GotoView(ViewModelBase viewModel, MenuItems menuItem, MainWindowMenu menu)
        {
            // Calls from other threads are re-run synchronously on the UI dispatcher, so the
            // caller returns only after navigation is done.
            if (Application.Current.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => GotoView(viewModel, menuItem, menu)));
                return;
            }

            // Does nothing when the view is already current or when the current view refuses to be
            // left; the menu is selected before the view changes.
            if (CurrentViewModel == viewModel || !LeaveCurrentViewModel())
                return;

            SelectMenuItem(menuItem, menu);
            CurrentViewModel = viewModel;
        }

        public virtual void GotoLoginView()
        {
            // Brings the window up without the restricted-access popup before the login view
            // replaces the current one.
            ShowApp(false);

            GotoView(_loginViewModel, MenuItems.None);
        }

        #region Search

        private void ShowSearchView()
        {
            SearchViewModelBase searchViewModelBase = CreateSearchViewModel();
            // Search opens under the Restore menu with no menu item selected.
            GotoView(searchViewModelBase, MenuItems.None, MainWindowMenu.Restore);
        }

        #endregion Search

        #region StatusReport
        /// <summary>
        /// Builds an XML document with account, machine, configuration, save set and translation
        /// sections, saves it in the user's application data folder, turns it into HTML with the
        /// stylesheet next to the assembly, copies the CSS files and opens the result. Only the
        /// report-info fetch and the transform stage catch exceptions; failures elsewhere leave
        /// this async void method uncaught.
        /// </summary>
        public async void ShowStatusReport()
        {
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarroTia");
            if (!Directory.Exists(appDataPath))
                Directory.CreateDirectory(appDataPath);

            // création du document
            XDocument xdoc = new XDocument();
            XElement data = new XElement("Raltezo");

            // user info
            var prefs = RemotingClientInstance.ApplicationPreferences;
            var userinfo = RemotingClientInstance.UserInfo;
            List<string> extensions = RemotingClientInstance.GetSystematicExtensions();

            SystemInfo info = new SystemInfo();
            ReportStatusInfo reportStatusInfo = null;
            
            try
            {
                // The wait cursor covers only the report-info call to the server.
                using (GetService<ICursorService>().ShowWaitCursor())
                {
                    reportStatusInfo = RemotingClientInstance.GetReportStatusInfo();
                }
            }
            catch (Exception exc)
            {
                GetService<IDialogService>().ShowError(exc);
                return;
            }

            // Client and reseller may be missing and then give empty text; subscription, report
            // address, marketing product and storage details are read without null checks.
            XElement accounts = new XElement("Account",
                new XElement("ReportDate", DateTime.Today.ToShortDateString()),
                new XElement("StartDate", userinfo.Subscription.SubscriptionStartDate.ToShortDateString()),
                new XElement("EndDate", userinfo.Subscription.SubscriptionEndDate.ToShortDateString()),
                new XElement("UserName", prefs.Local.UserName),
                new XElement("FullName", reportStatusInfo.Client != null ? reportStatusInfo.Client.FullName : string.Empty),
                new XElement("UserCompany", reportStatusInfo.Client != null ? reportStatusInfo.Client.CompanyName : string.Empty),
                new XElement("DealerCompany", reportStatusInfo.Reseller != null ? reportStatusInfo.Reseller.CompanyName : string.Empty),
                new XElement("MailAddress", userinfo.Report.ReportMailAddress),
                new XElement("MaxComputers", SoftwareInfo.SoftwareConfig.ComputerMax),
                new XElement("ProductName", ProductName),
                new XElement("SoftwareVersion", String.Format("{0} {1}", ProductName, SoftwareInfo.Version)),
                new XElement("MarketingProductType", reportStatusInfo.MarketingProduct.Name),
                new XElement("StorageSpace", FormatHelper.FormatSizeToString(userinfo.StorageSpace.MaximumStorageSpace))
                );

            data.Add(accounts);

            // machine info
            XElement machine = new XElement("MachineInfo");

            machine.Add(new XElement("OS",
                            new XAttribute("Name", info.OsInfo.Name),
                            new XAttribute("Edition", info.OsInfo.Edition),
                            new XAttribute("ServicePack", info.OsInfo.ServicePack)
                            ));

            // Browser, antivirus and disk sections are added only when their lists are non-empty,
            // so the stylesheet has to handle absent elements.
            if (info.Browsers.Count > 0)
                machine.Add(new XElement("Browsers", Linq.Select(info.Browsers, p =>
                    new XElement("Browser",
                        new XAttribute("Name", p.Name),
                        new XAttribute("Version", p.Version)
                        ))));

            if (info.Antivirus.Count > 0)
                machine.Add(new XElement("AntiViruses", Linq.Select(info.Antivirus, p =>
                    new XElement("AntiVirus",
                        new XAttribute("Company", p.CompanyName),
                        new XAttribute("Name", p.Name),
                        new XAttribute("Version", p.Version)
                        ))));

            if (info.LocalDisks.Count > 0)
                machine.Add(new XElement("Disks", Linq.Select(info.LocalDisks, p =>
                    new XElement("Disk",
                        new XAttribute("Name", p.Name),
                        new XAttribute("TotalSpace", FormatHelper.FormatSizeToString(p.TotalSize)),
                        new XAttribute("AvailableSpace", FormatHelper.FormatSizeToString(p.AvailableSize))
                        ))));

            if (info.NetworkInfo != null)
                machine.Add(new XElement("DefaultWebProxy",
                    new XAttribute("Host", info.NetworkInfo.DefaultWebProxyHost),
                    new XAttribute("Port", info.NetworkInfo.DefaultWebProxyPort)));
            
            // https://msdn.microsoft.com/en-us/library/system.windows.media.rendercapability.tier%28v=vs.110%29.aspx
            // RenderCapability.Tier returns an integer constructed using the following scheme:
            // Bytes 0-1: The major version. 2 for DirectX 9.x, 3 for DirectX 10.x
            // Bytes 2-3: The minor version. The minor version of the DirectX used.
            var tier = RenderCapability.Tier >> 16;
            // Following the existing comment, a Tier of 0x00020000 shifted right by 16 gives 2.
            machine.Add(new XElement("RenderingTier", tier));

            data.Add(machine);

            // conf info
            XElement conf = new XElement("Configuration");
            XElement execopts = new XElement("ExecutionOptions");
            if (prefs.Server.MinimizeOnLaunch)
                execopts.Add(new XElement("Option", Strings.configuration_start_minimized));
            if (prefs.Local.ShowSplashScreen)
                execopts.Add(new XElement("Option", Strings.configuration_show_splash_screen));
            if (prefs.Server.ExecuteBackupInForeground)
                execopts.Add(new XElement("Option", Strings.configuration_executeinforeground));
            if (!prefs.Server.CanStartBackupWhileOnBattery)
                execopts.Add(new XElement("Option", Strings.options_battery));
            // The time uses two-digit fields, so a start time of 7 h 5 min gives " 07:05".
            if (prefs.Server.ShutdownComputerPostTasks)
                execopts.Add(new XElement("Option", Strings.options_shutdown + String.Format(" {0:D2}:{1:D2}", prefs.Server.StartTime.Hours, prefs.Server.StartTime.Minutes)));
            if (prefs.Server.IsStandByTime)
                execopts.Add(new XElement("Option", Strings.options_neverLaunchBackupBetween + String.Format(" {0:D2}:{1:D2} ", prefs.Server.StandByStartTime.Hours, prefs.Server.StandByStartTime.Minutes) + Strings.options_and + String.Format(" {0:D2}:{1:D2}", prefs.Server.StandByFinishTime.Hours, prefs.Server.StandByFinishTime.Minutes)));

            conf.Add(execopts);

            XElement systematicExtensions = new XElement("SystematicExtensions");
            extensions.ForEach(s => systematicExtensions.Add(new XElement("Extension", string.Format("{0} ({1})", s, FileUtil.GetExtensionDescription(s)))));
            conf.Add(systematicExtensions);

            // The first three report options are exclusive (only the first true one is written),
            // while the alert options after them are independent, so several Alerts elements can
            // appear.
            if (prefs.Server.DontSendReport)
                conf.Add(new XElement("Alerts", Strings.ReportEmailOptions_DontSendReport));
            else if (prefs.Server.SendReportAfterEachBackup)
                conf.Add(new XElement("Alerts", Strings.ReportEmailOptions_SendReportAfterEachBackup));
            else if (prefs.Server.SendReportOnlyWhenErrorOnBackup)
                conf.Add(new XElement("Alerts", Strings.ReportEmailOptions_SendReportOnlyWhenErrorInBackup));
            if (prefs.Server.IsRetentionAlert)
                conf.Add(new XElement("Alerts", String.Format("{0} {1}{2}", Strings.options_alert_retention_begin, prefs.Server.RetentionAlertPercentage, Strings.options_alert_retention_end)));
            if (prefs.Server.IsEmptySelectionAlert)
                conf.Add(new XElement("Alerts", Strings.options_alert_selection_deleted));
            if (prefs.Server.IsStorageGainAlert)
                conf.Add(new XElement("Alerts", String.Format("{0} {1}{2}", Strings.options_alert_storage_begin, prefs.Server.StorageGainAlertPercentage, Strings.options_alert_storage_end)));
            if (prefs.Server.IsAutomaticAnalysisAlert)
                conf.Add(new XElement("Alerts", String.Format("{0} {1} {2}", Strings.options_alert_automatic_analyze_begin, prefs.Server.AutomaticAnalysisIntervall, Strings.options_alert_automatic_analyze_end)));
            if (prefs.Server.IsCorruptedDiskAlert)
                conf.Add(new XElement("Alerts", String.Format("{0}", Strings.options_alert_corrupted_disk)));

            conf.Add(new XElement("TempDirectory", prefs.Server.TempFolder));
            if (prefs.Server.EncryptionMode == EncryptionMode.Auto)
                conf.Add(new XElement("EncryptionMode", Strings.encryption_key_auto));
            else
                conf.Add(new XElement("EncryptionMode", Strings.encryption_key_manual));

            // restricted access
            if(userinfo.UserProfile != null && userinfo.UserProfile.IsRestrictedAccess)
                conf.Add(new XElement("RestrictedAccess", Strings.restricted_access_activated));
            else
                conf.Add(new XElement("RestrictedAccess", Strings.restricted_access_desactivated));

            if (prefs.Server.IsCustomBandwidthUsage)
            {
                // Times are padded to two digits, for example 8 h 30 min gives "08:30".
                if (prefs.Server.UseAlwaysOptionalTransferSpeed == false)
                    conf.Add(new XElement("PerformanceSpeed", string.Format(Strings.performance_restrictedtime, prefs.Server.TransferSpeed, string.Format("{0}:{1}", prefs.Server.OptionalTransferSpeedStartTime.Hours.ToString("00"), prefs.Server.OptionalTransferSpeedStartTime.Minutes.ToString("00")), string.Format("{0}:{1}", prefs.Server.OptionalTransferSpeedEndTime.Hours.ToString("00"), prefs.Server.OptionalTransferSpeedEndTime.Minutes.ToString("00")))));
                else
                    conf.Add(new XElement("PerformanceSpeed", string.Format(Strings.performance_speed, prefs.Server.TransferSpeed)));
            }

            if (prefs.Local.UseProxy)
            {
                string server = String.Format("{0} : {1}:{2}", Strings.address, prefs.Local.ProxyHostName, prefs.Local.ProxyTCPPort);
                string login = String.Format("{0} : {1}{2}{3}", Strings.username, prefs.Local.ProxyDomain, (string.IsNullOrEmpty(prefs.Local.ProxyDomain)) ? "" : "\\", prefs.Local.ProxyUserName);

                conf.Add(new XElement("Proxy",
                    new XAttribute("UserName", login),
                    new XAttribute("HostName", server)));
            }

            XElement profiles = new XElement("Profiles");
            // Keyed by identity id: duplicate ids make ToDictionary throw, and a path whose
            // CredentialsId is not a known id throws on lookup below.
            var identities = RemotingClientInstance.GetKnownIdentities().ToDictionary(p => p.Id, p => p);
            identities.Values.ToList().ForEach(p => profiles.Add(new XElement("Profile", new XAttribute("UserName", p.ToString()))));
            RemotingClientInstance.GetPathIdentities().ToList().ForEach(p => profiles.Add(new XElement("Path", new XAttribute("Directory", p.Path ?? string.Empty), new XAttribute("UserName", identities[p.CredentialsId].UserName ?? string.Empty))));
            conf.Add(profiles);

            XElement groups = new XElement("Groups");

            var filegroups = RemotingClientInstance.GetFileGroups();
            foreach (FileGroup fs in filegroups)
            {
                // Built-in groups take their localized name from the resource key, custom groups
                // their own name; a null result becomes an empty attribute.
                string groupname = string.IsNullOrEmpty(fs.ResourceKey) ? fs.CustomName : Strings.ResourceManager.GetString(fs.ResourceKey);
                XElement group = new XElement("Group", new XAttribute("Name", (groupname ?? "")));
                group.Add(Linq.Select(fs.Extensions, p => new XElement("Extension", p)));
                groups.Add(group);
            }
            conf.Add(groups);

            XElement plugins = new XElement("Plugins");
            RemotingClientInstance.UserInfo.Options.ForEach(o => plugins.Add(new XElement("Plugin", o)));
            conf.Add(plugins);

            data.Add(conf);

            XElement xsavesets = new XElement("SaveSets");
            data.Add(xsavesets);

            // savesets
            foreach (var saveSet in _saveSets)
            {
                var iss = RemotingClientInstance.GetRemotingSaveSet(saveSet.SaveSetId);
                if (String.IsNullOrEmpty(iss.SaveSetName))
                    continue;

                var xsaveset = new XElement("SaveSet",
                    new XAttribute("Name", iss.SaveSetName),
                    new XAttribute("StorageType", iss.StorageType));
                xsavesets.Add(xsaveset);

                var sp = iss.SaveSetPreferences;
                XElement subnode = new XElement("Backup");
                xsaveset.Add(subnode);

                XElement include = new XElement("Include");
                subnode.Add(include);

                XElement exclude = new XElement("Exclude");
                subnode.Add(exclude);

                foreach (ISelectionItem ss in iss.GetSelectionsWithFilters().ToList())
                {
                    string s = FormatSelection(ss, info.LocalDisks);
                    // Selections that FormatSelection cannot show, such as volumes missing from
                    // the local disk list, are skipped.
                    if (String.IsNullOrEmpty(s))
                        continue;

                    if (ss.Excluded)
                        exclude.Add(new XElement("Item", s));
                    else
                        include.Add(new XElement("Item", s));
                }

                XElement filters = new XElement("Filters");
                subnode.Add(filters);

                iss.GetFileFiltersForSelection().ToList().ForEach(filter => filters.Add(GetFileFilter(filter, filegroups)));

                subnode = new XElement("FileManagement");
                xsaveset.Add(subnode);

                // Each file option that is switched off adds an Option element; enabled options
                // are not listed.
                if (!sp.SaveOpenFiles)
                    subnode.Add(new XElement("Option", Strings.filteringoptions_saveopenfiles));
                if (!sp.SaveHiddenFiles)
                    subnode.Add(new XElement("Option", Strings.filteringoptions_savehiddenfiles));
                if (!sp.SaveSystemFiles)
                    subnode.Add(new XElement("Option", Strings.filteringoptions_savesystemfiles));
                if (!sp.SavePathTooLongFiles)
                    subnode.Add(new XElement("Option", Strings.filteringoptions_savepathtoolongfiles));
                if (!sp.SaveAccessDeniedFiles)
                    subnode.Add(new XElement("Option", Strings.filteringoptions_saveaccessdeniedfiles));

                subnode = new XElement("Scripts");
                xsaveset.Add(subnode);

                if (sp.RunScriptBefore)
                    subnode.Add(new XElement("Script",
                        new XAttribute("Type", Strings.script_before_backup),
                        new XElement("ScriptData", sp.ScriptBefore)));
                if (sp.RunScriptAfter)
                    subnode.Add(new XElement("Script",
                        new XAttribute("Type", Strings.script_after_backup),
                        new XElement("ScriptData", sp.ScriptAfter)));

                subnode = new XElement("Planning");
                xsaveset.Add(subnode);

                // The manual-launch line is always written when planning exists; scheduled tasks
                // follow only if they are custom and active.
                if (saveSet.BackupPlanification != null)
                {
                    PlanificationViewModel plan = saveSet.BackupPlanification;

                    XElement task = new XElement("BackupTask");
                    subnode.Add(task);
                    // add manual launches
                    task.Add(new XElement("Frequency", string.Format("{0}.  {1}", Strings.schedule_Manually, string.Format(Strings.stateform_conservefiles, sp.SnapshotDeletionDelay))));

                    // add task schedules
                    var tasks = plan.TasksList.Where(task1 => task1.IsCustomTask).ToList();
                    tasks.ForEach(p =>
                    {
                        if (p.Status)
                            task.Add(new XElement("Task", String.Format("{0} {1}. {2}", p.ScheduleTypeDescription, p.ScheduleSpanDescription, p.MaxSnapshotText)));
                    });
                }


                subnode = new XElement("OfflineBackup");
                xsaveset.Add(subnode);

                if (iss.IsDisconnectable)
                {
                    // The offline quota is a percentage of the drive: a 500 GB drive at 20 gives
                    // 100 GB. Multiplying before dividing keeps whole-number precision in the long
                    // arithmetic.
                    long drivesize = (await RemotingClientInstance.GetDiskUsageAsync(prefs.Server.DisconnectedStorageRoot)).TotalSize * prefs.Server.DisconnectedQuota / 100;

                    subnode.Add(new XElement("OfflineBackup",
                        string.Format(Strings.report_offline_backup_active, prefs.Server.DisconnectedQuota, FormatHelper.FormatSizeToString(drivesize), prefs.Server.DisconnectedStorageRoot)));
                }
                else
                {
                    subnode.Add(new XElement("OfflineBackup", Strings.report_offline_backup_inactive));
                }
            }

            // translations
            XElement dictionary = new XElement("Dictionary");
            // Collects resource strings STATUSREPORT_01, STATUSREPORT_02 and so on until the first
            // missing key; past 99 the format gives three digits, such as STATUSREPORT_100.
            int i = 1;
            while (true)
            {
                string key = String.Format("STATUSREPORT_{0:D2}", i);
                string term = Strings.ResourceManager.GetString(key);
                if (term == null)
                    break;

                XElement element = new XElement("term", term);
                element.Add(new XAttribute("name", key));
                dictionary.Add(element);

                i++;
            }
            data.Add(dictionary);
            xdoc.Add(data);

            // sauvegarde XML du fichier de status
            string filename = Path.Combine(appDataPath, "StatusReport.xml");
            string outputfile = Path.Combine(appDataPath, "StatusReport.html");

            // The transform reads the saved file, so the XML must be written before the stylesheet
            // runs.
            xdoc.Save(filename);

            // génération du document de status
            try
            {
                XslCompiledTransform xslt = new XslCompiledTransform();
                string stypefilename = Path.Combine(appPath, "StatusReport.xsl");
                // A missing stylesheet raises an exception that the catch below shows to the user.
                if (!File.Exists(stypefilename))
                    throw new Exception(Strings.file_doesnt_exist + " " + stypefilename);

                xslt.Load(stypefilename);
                xslt.Transform(filename, outputfile);

                File.Copy(Path.Combine(appPath, "style.css"), Path.Combine(appDataPath, "style.css"), true);
                File.Copy(Path.Combine(appPath, "print.css"), Path.Combine(appDataPath, "print.css"), true);

                // affiche le résultat
                Process.Start(outputfile);
            }
            catch (Exception exc)
            {
                GetService<IDialogService>().ShowError(exc);
            }
        }

        /// <summary>
        /// The custom applications root shows as the localized group name; an entry under it
        /// becomes "group\app", with the VM name added for VMware. When no custom application
        /// matches, it falls through to the checks below. A volume shows as "Label (Name)", or null
        /// when it is not a local disk, and any other item shows its raw path.
        /// </summary>
        private string FormatSelection(ISelectionItem item, List<LocalDiskInfo> localDisks)
        {
            if (item.Type == FileAttributeType.ApplicationDirectory
                && item.ItemPath.StartsWith("Custom Applications", StringComparison.OrdinalIgnoreCase))
            {
                if (String.Compare(item.ItemPath, "Custom Applications", StringComparison.OrdinalIgnoreCase) == 0)
                    return Strings.group_application_custom;

                var customApp = RemotingClientInstance.GetCustomApplications().FirstOrDefault(a => item.ItemPath.Contains(a.Id, StringComparison.OrdinalIgnoreCase));
                if (customApp != null)
                {
                    string customAppName = string.Format("{0}\\{1}", Strings.group_application_custom, customApp.Name);
                    if (customApp.Type == GroupApplicationType.VMware)
                    {
                        customAppName += "\\" + CustomApplicationPathHelper.GetVMwareVmName(item.ItemPath);
                    }
                    return customAppName;
                }
                    
            }

            if (item.Type == FileAttributeType.Volume)
            {
                var localDisk = localDisks.FirstOrDefault(d => String.Compare(d.VolumeName, item.ItemPath.NormalizePath(), StringComparison.OrdinalIgnoreCase) == 0);

                if (localDisk == null)
                    return null;

                return string.Format("{0} ({1})", localDisk.VolumeLabel, localDisk.Name);
            }

            return item.ItemPath;
        }

        /// <summary>
        /// Asks which save sets and settings to export and then for a folder, network folders
        /// allowed; a cancelled folder dialog returns the empty starting path, so nothing is
        /// written. An existing file with the same name is deleted first, and the file is named
        /// after the product with ".config.dat".
        /// </summary>
        public async void ExportConfigurationTemplate()
        {
            var importExportModel = new PromptImportExportConfigBase(RemotingClientInstance, RemotingClientInstance.GetSaveSets(true), null, true);
            var result = GetService<IDialogService>().Show(importExportModel);
            if ((result.HasValue) && (result.Value))
            {
                var path = await OpenSelectFolderBoxAsync(string.Empty, string.Empty, true, Strings.export_location_select, Strings.select_folder_location);
                var filename = Path.Combine(path, ProductName + ".config.dat");
                try
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        if (File.Exists(filename))
                            File.Delete(filename);

                        var saveSets = importExportModel.ToImportExportSaveSets.Where(saveSet => saveSet.ImportExportSaveSet)
                                              .Select(saveSet => saveSet.SaveSet).ToList();

                        RemotingClientInstance.ExportConfiguration(filename, saveSets,
                                                                   importExportModel.ImportExportConfig);

                        OpenMessageBox(Strings.export_config_title,
                            string.Format(Strings.export_config_ok, filename), true);
                    }
                }
                catch (Exception exc)
                {
                    GetService<IDialogService>().ShowError(exc, string.Format(Strings.export_config_ko, filename), Strings.export_config_title);
                }
            }
        }
        #endregion

        #region select file
        /// <summary>
        /// Pauses all transfers first; the finally block resumes them on every path, early returns
        /// included. It stops when a transfer is active or no file is chosen, otherwise reads the
        /// file through the server, asks what to apply, applies it, logs a ConfigImport event and
        /// reloads save sets and the dashboard. A failure shows the error and logs an error event
        /// with the exception message.
        /// </summary>
        public async void ImportConfigurationTemplate()
        {
            try
            {
                RemotingClientInstance.PauseAll();
                if (RemotingClientInstance.CheckActiveOrPendingTransfer())
                {
                    GetService<IDialogService>().ShowMessage(Strings.unavailable_during_transfer);
                    return;
                }

                string path = OpenSelectFileBox(string.Empty, Strings.import_location_select);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                // The file stream stays open while the user works through the import prompt.
                using (var ins = File.OpenRead(path))
                {
                    var imported = await RemotingClientInstance.ImportConfigurationAsync(ins);

                    var importExportModel = new PromptImportExportConfigBase(RemotingClientInstance, imported.SaveSets,
                                                                             RemotingClientInstance.GetSaveSets(true), imported.Config);
                    var result = GetService<IDialogService>().Show(importExportModel);
                    if ((result.HasValue) && (result.Value))
                    {
                        using (GetService<ICursorService>().ShowWaitCursor())
                        {
                            var saveSets = importExportModel.ToImportExportSaveSets.Where(saveSet => saveSet.ImportExportSaveSet)
                                                  .Select(saveSet => saveSet.SaveSet).ToList();

                            RemotingClientInstance.SetImportedConfiguration(saveSets, importExportModel.ImportExportConfig, false);

                            RemotingClientInstance.AddEvent(new ApplicationEvent
                            {
                                ReportId = String.Empty,
                                EventType = ApplicationEventType.ConfigImport,
                                Timestamp = DateTime.Now,
                                SaveSetName = String.Empty,
                                Severity = ApplicationEventSeverity.Information,
                                Message = String.Empty
                            });

                            LoadSaveSets();
                            DashBoardViewModel.Refresh();
                        }

                        OpenMessageBox(Strings.import_config_title, string.Format(Strings.import_config_ok, path), true);
                    }
                }
            }
            catch (Exception exc)
            {
                GetService<IDialogService>().ShowError(exc, Strings.import_config_ko, Strings.import_config_title);

                RemotingClientInstance.AddEvent(new ApplicationEvent
                {
                    ReportId = String.Empty,
                    EventType = ApplicationEventType.ConfigImport,
                    Timestamp = DateTime.Now,
                    SaveSetName = String.Empty,
                    Severity = ApplicationEventSeverity.Error,
                    Message = exc.Message
                });
            }
            finally
            {
                // unlock pending transfers
                RemotingClientInstance.ResumeAll();
            }
        }

        public void ResetForgottenPassword()
        {
            try
            {
                // Resets the administrator profile's password and then tells the user; any failure
                // is shown as an error.
                RemotingClientInstance.ResetUserProfilePassword(UserProfile.Administrator);
                GetService<IDialogService>().ShowMessage(Strings.configuration_modify_administrator_lost_email, Strings.configuration_restrictedaccess);
            }
            catch (Exception exc)
            {
                GetService<IDialogService>().ShowError(exc);
            }
        }

        /// <summary>
        /// Builds one readable line from five space-separated parts: include or exclude, target,
        /// criterion, operator text and operand. The operator text comes from the resource key
        /// "FileFilterOperator_{Criteria}_{Operator}", for example
        /// "FileFilterOperator_Size_GreaterThan", and a missing key shows as that key in square
        /// brackets.
        /// </summary>
        private XElement GetFileFilter(FileFilter filter, IEnumerable<FileGroup> filegroups)
        {
            StringBuilder description = new StringBuilder();
            if (filter.Exclude)
                description.Append(Strings.FileFilterType_Exclude);
            else
                description.Append(Strings.FileFilterType_Include);
            description.Append(" ");

            switch (filter.Target)
            {
                case FilterTargetType.FileOnly:
                    description.Append(Strings.FileFilterTargetType_File);
                    break;
                case FilterTargetType.DirectoryOnly:
                    description.Append(Strings.FileFilterTargetType_Directory);
                    break;
                case FilterTargetType.Both:
                    description.Append(Strings.FileFilterTargetType_Any);
                    break;
            }
            description.Append(" ");

            // Enum.Parse throws for a criteria string with no matching enum name, so the default
            // branch below only handles enum values this switch does not list.
            var filterCriteria = (FilterCriteria)Enum.Parse(typeof(FilterCriteria), filter.Criteria);
            string operand = filter.Operand;
            switch (filterCriteria)
            {
                case FilterCriteria.FileName:
                    description.Append(Strings.FileFilterCriteria_FileName);
                    break;
                case FilterCriteria.DateModified:
                    description.Append(Strings.FileFilterCriteria_ModificationDate);
                    // Date operands are stored as ticks and shown as a short date in the current
                    // culture.
                    operand = new DateTime(long.Parse(filter.Operand)).ToShortDateString();
                    break;
                case FilterCriteria.Size:
                    description.Append(Strings.FileFilterCriteria_Size);
                    break;
                case FilterCriteria.File:
                    description.Append(Strings.FileFilterCriteria_State);
                    break;
                case FilterCriteria.Type:
                    description.Append(Strings.FileFilterCriteria_Type);
                    FileGroup fileGroup = null;
                    // Free-text type operands are shown under the "other" group; otherwise the
                    // operand is a group id, and an unknown id leaves the raw operand unchanged.
                    if (filter.FreeTextOperand)
                        fileGroup = Linq.FirstOrDefault(filegroups, g => g.Id == "other");
                    else
                        fileGroup = Linq.FirstOrDefault(filegroups, g => g.Id == operand);

                    if (fileGroup != null)
                        operand = string.IsNullOrEmpty(fileGroup.ResourceKey) ? fileGroup.CustomName : Strings.ResourceManager.GetString(fileGroup.ResourceKey);
                    break;
                default:
                    description.Append(String.Format("[FileFilterCriteria_{0}]", filter.Criteria));
                    break;
            }
            description.Append(" ");

            string resKey = string.Format("FileFilterOperator_{0}_{1}", filter.Criteria, filter.Operator);
            string resValue = Strings.ResourceManager.GetString(resKey);
            if (resValue == null)
                description.Append(String.Format("[{0}]", resKey));
            else
                description.Append(resValue);
            description.Append(" ");

            description.Append(operand);

            return new XElement("Filter", description.ToString());
        }

        #endregion

        public bool BmrSaveSetAllowed
        {
            get { return _BmrSaveSetAllowed; }
            set
            {
                _BmrSaveSetAllowed = value;
                OnPropertyChanged("BmrSaveSetAllowed");
            }
        }

        /// <summary>
        /// Rebuilds the access list for the new value. The backup list view stays open if the list
        /// allows it in a pro edition, or while a backup transfer runs; the restore view follows
        /// the backup list or a running restore. Unrestricted pro opens both, restricted pro with
        /// no transfer opens neither, and non-pro opens restore only during a restore transfer.
        /// Restricted access also disables the shell listener.
        /// </summary>
        public bool IsRestrictedAccess
        {
            get { return _isRestricted; }
            set
            {
                _isRestricted = value;
                OnPropertyChanged("IsRestrictedAccess");
                UserAccessList = GetAccessList(value);
                UserAccessList.EnableSaveSetBackupListView = (UserAccessList.EnableSaveSetBackupListView && SoftwareInfo.IsProVersion) || (_currentTransfersViewModel != null && _currentTransfersViewModel.OperationType == OperationType.Backup);
                UserAccessList.EnableRestoreView = UserAccessList.EnableSaveSetBackupListView || (_currentTransfersViewModel != null && _currentTransfersViewModel.OperationType == OperationType.Restore);
                _shellListener.IsEnabled = !(_isRestricted);
                OnPropertyChanged("UserAccessList");
                OnPropertyChanged("ShowAdvancedMenu");
            }
        }

        public bool ShowAdministrationMode
        {
            get { return _showAdministrationMode; }
            set
            {
                _showAdministrationMode = value;
                OnPropertyChanged("ShowAdministrationMode");
            }
        }

        public UserProfileAccessList UserAccessList
        {
            get { return _userAccessList; }
            set
            {
                _userAccessList = value;
                OnPropertyChanged("UserAccessList");
            }
        }

        /// <summary>
        /// Unrestricted access turns on all 19 flags set below; restricted access turns on only
        /// dashboard, reports, backup launch and transfers, and every other flag keeps its default.
        /// </summary>
        private static UserProfileAccessList GetAccessList(bool isRestricted)
        {
            if (!isRestricted)
            {
                return new UserProfileAccessList
                {
                    EnableComputerParkView = true,
                    EnableEventsView = true,
                    EnableConfigurationView = true,
                    EnablePlanificationView = true,
                    EnableRestoreView = true,
                    EnableSaveSetAdvancedOptionsView = true,
                    EnableSaveSetBackupListView = true,
                    EnableSaveSetWizardView = true,
                    EnableSaveSetBrowserView = true,
                    EnableSaveSetChangePlanificationView = true,
                    EnableSaveSetChangeSelectionView = true,
                    EnableDashboardView = true,
                    EnableReportsView = true,
                    EnableSaveSetLaunchBackupView = true,
                    EnableTransfersView = true,
                    EnableSaveSetDelete = true,
                    EnableSaveSetRename = true,
                    EnableChangeBackupLocation = true,
                    EnableSaveSetShow = true,
                };
            }
            return new UserProfileAccessList
            {
                EnableDashboardView = true,
                EnableReportsView = true,
                EnableSaveSetLaunchBackupView = true,
                EnableTransfersView = true,
            };
        }

        /// <summary>
        /// A false result from the server means the server-side configuration changed; the user is
        /// told and the method returns false.
        /// </summary>
        public bool SynchronizeConfiguration()
        {
            // Synchronisation du serveur.
            if (RemotingClientInstance.SynchronizeConfiguration())
                return true;

            // Configuration modifiée sur le serveur.
            GetService<IDialogService>().ShowMessage(Strings.configuration_modifiedinserver, Strings.configuration_generaltitle);
            return false;
        }
    }
}
