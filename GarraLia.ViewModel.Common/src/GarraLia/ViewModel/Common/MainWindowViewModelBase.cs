/*
 * Abstract WPF main-window view model that links the client to its background Windows service
 * through an IRemotingClient and turns that service's events into dialogs, view changes and
 * permission updates. The constructor only loads the logo and style and wires remoting and
 * shell-extension events. Init must run next: it checks the service, relaunches it through a
 * launcher when it is stopped, otherwise waits, connects, loads the software configuration and
 * permissions, and creates the tray icon. Remoting and timer events are marshalled onto the
 * dispatcher before they touch views, save-set lists or permissions. Derived classes supply the
 * concrete views and navigation through the abstract and virtual members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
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
using System.Windows.Threading;
using System.Xml.Linq;
using GarraLia.Common.Service;
using GarraLia.Common.Service.Implementation;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ShellExtensionHandler;
using GarraLia.Utils.IO;
using GarraLia.Utils.Threading;
using GarraLia.ViewModel.Common.AccountsModel;
using GarraLia.ViewModel.Common.ConfigurationModel;
using Microsoft.Win32;
using Unity;
using Unity.Resolution;
using CommonServiceLocator;
using System.Timers;
using GarraLia.Common.Utils;
using GarraLia.Common.Utils.Collections;
using GarraLia.Common.Utils.Extensions;
using GarraLia.Common.ViewModel;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.ViewModel.Common.FeaturePermission;
using NLog;
using Strings = GarraLia.Localization.Strings;
using Timer = System.Timers.Timer;


namespace GarraLia.ViewModel.Common
{
    public abstract class MainWindowViewModelBase : HolderWindowViewModel, IViewModelSelector
    {
        /// <summary>
        /// Set only in Init. ExportConfigurationTemplate, ImportConfigurationTemplate,
        /// RestartAfterUpdate and InitNotifyIconService resolve through it, so they need Init to
        /// have run first.
        /// </summary>
        private IUnityContainer _container;
        /// <summary>
        /// Filled by Init from the service. IsProVersion, the dashboard command's CanExecute,
        /// CheckLicence, GotoFirstView and the tray icon setup read it without a null check.
        /// </summary>
        protected SoftwareConfig _softwareConfig;
        private GarroTiaCommandDelegate _helpCommand;
        private GarroTiaCommandDelegate _gotoWebCommand;

        private GarroTiaCommandDelegate _showDashboardCommand;

        private bool _isLoginOK;

        /// <summary>
        /// Set by the restart-needed handler and by the disconnect handler, so a later disconnect
        /// does not start a second relaunch.
        /// </summary>
        private bool _isRestarting;

        private INotifyIconService _notifyIconService;

        private bool _isWaiting;

        private TransfersBaseViewModel _currentTransfersViewModel;
        private GarroTiaCommandDelegate _showSearch;
        private GarroTiaCommandDelegate _showAccessMode;
        private SaveSets _saveSets;
        protected RetryViewModel _retryViewModel;
        protected OAuthViewModelBase _oAuthViewModel;
        protected ShellExtensionListener _shellListener;
        private ImageSource _productLogo;
        /// <summary>
        /// Bound flag that CheckLicence raises before it shows the licence prompt.
        /// </summary>
        private bool _isMustCloseSplashScreen;
        private bool _isRetrying;
        /// <summary>
        /// Created on first need by SetRestrictedAccessTimer and reused for every later start.
        /// </summary>
        private Timer _restrictedAccessTimer;
        private string _waitingText;

        private const string DefaultHelpUrl = "http://help.example/";

        /// <summary>
        /// Starts true and keeps that value until Init copies the server's setting.
        /// </summary>
        private bool _isNotRemoteConfigurationMode = true;
        /// <summary>
        /// Stays false until the first completed synchronisation or configuration update, so tray
        /// "Open" requests are ignored while the client is still loading.
        /// </summary>
        private bool _canShow;
        private bool _isLicenceOk;
        private string _editorName;
        private bool _BmrSaveSetAllowed;

        /// <summary>
        /// Logo and style loading sit in their own try, so a failure there only shows an error
        /// dialog and does not stop the remoting wiring. A failure in the second try is only
        /// logged, which can leave RemotingClientInstance or _shellListener null.
        /// </summary>
        protected MainWindowViewModelBase(string displayName)
        {
            IsLicenceOk = true;
            // The logo is looked up in an "Images" folder beside the running executable. If that
            // file is missing, the "logo" application resource is used instead, and that resource
            // may also be missing.
            string imagePath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Images\\logo.png");
            try
            {
                if (File.Exists(imagePath))
                    ProductLogo = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath));
                else
                    ProductLogo = Application.Current.TryFindResource("logo") as ImageSource;
                CustoStyle.Load(Application.Current.Resources);
            }
            catch (Exception ex)
            {
                GetService<IDialogService>().ShowError(ex, ex.Message);
            }
            try
            {
                // ProductName must be set before the ShellExtensionListener is created, because
                // the listener is built from it.
                ProductName = displayName;
                // Registers this instance as the selector that every GarroTiaCommandDelegate uses.
                // The last MainWindowViewModelBase constructed wins.
                GarroTiaCommandDelegate.ViewModelSelector = this;
                // Two registrations of IRemotingClient are resolved. The named "real" one is used
                // for the pause check and for Disconnect, and the default one carries every event
                // subscription and call.
                RemotingClientRealInstance = GetService<IRemotingClient>("real");
                RemotingClientInstance = GetService<IRemotingClient>();
                RemotingClientInstance.onUIMessageEvent += new MessageEventHandler(RemotingClientOnUIMessageEvent);
                RemotingClientInstance.onRestartNeeded += new EventHandler(RemotingClientInstance_onRestartNeeded);
                RemotingClientInstance.onDisconnected += new EventHandler(RemotingClientInstance_onDisconnected);
                RemotingClientInstance.onNetworkShareCredentialsNeeded += RemotingClientInstance_onNetworkShareCredentialsNeeded;
                RemotingClientInstance.onUserValidationNeeded += RemotingClientInstance_onUserValidationNeeded;
                RemotingClientInstance.onAuthenticationException += RemotingClientInstance_onAuthenticationException;

                // The listener is only created and subscribed here. GotoFirstView starts it for
                // the pro version, and CloseApp disposes it.
                _shellListener = new ShellExtensionListener(ProductName);
                _shellListener.ShellCommand += new EventHandler<ShellEventArg>(ListenShellCommand);
            }
            catch (Exception e)
            {
                RemotingClient.RemotingClient.Log(e.Message);
                RemotingClient.RemotingClient.Log(e.StackTrace);
            }
        }

        protected abstract bool AllowNetworkLocations { get; }

        protected abstract void RemotingClientInstance_onAuthenticationException(object sender, EventArgs e);

        protected abstract void ListenShellCommand(object sender, ShellEventArg e);

        public ImageSource ProductLogo
        {
            get => _productLogo;
            set
            {
                _productLogo = value;
                OnPropertyChanged(nameof(ProductLogo));
            }
        }

        public string ProductName { get; set; }

        public bool IsLoginOK
        {
            get => _isLoginOK;
            // SetProperty raises change notification under the given name.
            set => SetProperty(ref _isLoginOK, value, nameof(IsLoginOK));
        }

        public bool IsMustCloseSplashScreen
        {
            get => _isMustCloseSplashScreen;
            set => SetProperty(ref _isMustCloseSplashScreen, value, nameof(IsMustCloseSplashScreen));
        }

        public bool IsRestarting
        {
            get => _isRestarting;
            set => SetProperty(ref _isRestarting, value, nameof(IsRestarting));
        }

        public bool IsRetrying
        {
            get => _isRetrying;
            set => SetProperty(ref _isRetrying, value, nameof(IsRetrying));
        }

        /// <summary>
        /// Returns null here. Derived classes override it to expose their own retry view model.
        /// </summary>
        public virtual RetryViewModel RetryViewModel => null;

        public bool IsNotRemoteConfigurationMode
        {
            get => _isNotRemoteConfigurationMode;
            set => SetProperty(ref _isNotRemoteConfigurationMode, value, nameof(IsNotRemoteConfigurationMode));
        }


        /// <summary>
        /// Reads _softwareConfig directly, so it only works after Init has loaded the
        /// configuration.
        /// </summary>
        public bool IsProVersion => _softwareConfig.IsProVersion;
        public bool ShowBrowseSnapshot => FeaturePermission.PermissionProvider.CanRestore;
        public bool ShowDeleteSnapshot => FeaturePermission.PermissionProvider.Has(PermissionFeature.FullAccess);
        public IList<ISelectionItem> Selections { get; set; }
        public IList<ISelectionItem> FilteredSelections { get; set; }
        public IRemotingClient RemotingClientInstance { get; set; }
        public IRemotingClient RemotingClientRealInstance { get; set; }

        public abstract void ShowTransfer(ProgressionViewModel progressionViewModel);
        public abstract void GotoDashboard();
        public abstract void GotoDiagnosticView();
        public abstract void ShowSaveSetWizard(RangeObservableCollection<ISelectionItem> selections);
        public abstract void CheckForUpdateAutomatic();
        public abstract MenuItems SelectedMenuItem { get; set; }
        public abstract MainWindowMenu SelectedMenu { get; set; }
        public abstract void SelectMenuItem(MenuItems menuItem, MainWindowMenu menu);
        public abstract DashboardViewModelBase DashBoardViewModel { get; }
        public abstract bool IsSaveSetCreated { get; }

        #region Commands

        #region HelpCommand

        /// <summary>
        /// Get the command to show help.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                // Each command is created the first time its property is read and then cached, so
                // all bindings share one instance and one set of handlers.
                if (_helpCommand == null)
                {
                    // The command is built from the HistoryCommand enum name, in the same way as
                    // the other commands in this region.
                    _helpCommand = new GarroTiaCommandDelegate(HistoryCommand.HelpMenu.ToString());
                    _helpCommand.ExecuteTargets += new System.Action(Help);
                }

                return _helpCommand;
            }
        }

        #endregion

        #region GotoWebCommand

        /// <summary>
        /// Get the command to go to .net web application.
        /// </summary>
        public ICommand GotoWebCommand
        {
            get
            {
                if (_gotoWebCommand == null)
                {
                    _gotoWebCommand = new GarroTiaCommandDelegate(HistoryCommand.GoToWebSiteMenu.ToString());
                    _gotoWebCommand.ExecuteTargets += new System.Action(OpenWebInterface);
                }

                return _gotoWebCommand;
            }
        }

        #endregion

        #region ShowDashBoard

        public ICommand ShowDashBoardCommand
        {
            get
            {
                if (_showDashboardCommand == null)
                {
                    _showDashboardCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowDashboard.ToString());
                    // The dashboard can be reached only once a save set exists, or at any time in
                    // the perso version. WPF re-queries this when
                    // CommandManager.InvalidateRequerySuggested fires, for example at the end of
                    // OnCSUpdate.
                    _showDashboardCommand.CanExecuteTargets += () => IsSaveSetCreated || _softwareConfig.IsPersoVersion;
                    _showDashboardCommand.ExecuteTargets += new System.Action(GotoDashboard);
                }

                return _showDashboardCommand;
            }
        }

        #endregion

        #region ShowSearchCommand

        /// <summary>
        /// Get the command to show the search user interface.
        /// </summary>
        public ICommand ShowSearchCommand
        {
            get
            {
                if (_showSearch == null)
                {
                    _showSearch = new GarroTiaCommandDelegate(HistoryCommand.Search.ToString());
                    _showSearch.ExecuteTargets += new System.Action(ShowSearchView);
                    // Search availability is decided by the derived class's CanSearch.
                    _showSearch.CanExecuteTargets += CanSearch;
                }

                return _showSearch;
            }
        }

        #endregion

        #region ShowAccessCommand

        public ICommand ShowAccessCommand
        {
            get
            {
                if (_showAccessMode == null)
                {
                    _showAccessMode = new GarroTiaCommandDelegate(HistoryCommand.ShowAccessMode.ToString());
                    _showAccessMode.ExecuteTargets += new System.Action(ShowAccessView);
                }

                return _showAccessMode;
            }
        }

        #endregion

        #endregion

        #region IViewModelSelector Members

        /// <summary>
        /// Check if the application can be closed
        /// </summary>
        /// <returns>The application is allowed to quit</returns>
        protected bool CanExitApplication()
        {
            // Exit is refused only when the real client reports a paused server. Any exception
            // while asking, such as a lost connection, is swallowed, and exit is allowed.
            try
            {
                if (RemotingClientRealInstance != null && RemotingClientRealInstance.IsServerPaused)
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        private string HelpUrl
        {
            get
            {
                // The help URL comes from the local preferences. When it is empty, the two-letter
                // language code is appended to DefaultHelpUrl, so a French UI gets DefaultHelpUrl
                // followed by "fr".
                string helpUrl = RemotingClientInstance.LocalApplicationPref.HelpUrl;
                if (string.IsNullOrEmpty(helpUrl))
                {
                    helpUrl = $"{DefaultHelpUrl}{LanguageHelper.Current.TwoLetterISOLanguageName}";
                }

                return helpUrl;
            }
        }

        /// <summary>
        /// Get help for product.
        /// </summary>
        public void Help()
        {
            GotoWeb(HelpUrl);
        }

        /// <summary>
        /// Open browser to the web interface.
        /// </summary>
        public void OpenWebInterface()
        {
            // With no configured web URL, the user's web client workspace address is built from
            // UserURI and UserWorkspace.
            var webUrl = RemotingClientInstance.LocalApplicationPref.WebUrl;
            if (string.IsNullOrEmpty(webUrl))
            {
                webUrl = GetWorkspaceUri(null);
            }

            GotoWeb(webUrl);
        }

        /// <summary>
        /// Display the reinstall wizard.
        /// </summary>
        public virtual void DisplayReinstallWizard()
        {
        }

        public virtual void GotoFirstView()
        {
            try
            {
                // InitRemotingClient runs first. The shell-extension listener is started only for
                // the pro version and is enabled only when full access is granted. IsLoginOK
                // becomes true only if none of these steps throws.
                RemotingClientInstance.InitRemotingClient();

                if (_softwareConfig.IsProVersion)
                {
                    _shellListener.Start();
                    _shellListener.IsEnabled = FeaturePermission.PermissionProvider.Has(PermissionFeature.FullAccess);
                }

                IsLoginOK = true;
            }
            catch (SuspendedAccountException ex)
            {
                // The message box and close are queued on the dispatcher. The suspended-account
                // exception is still rethrown to the caller.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    OpenMessageBox(Strings.login_identify, Strings.login_suspended_account, true);
                    CloseApp(WindowCloseAction.HideOnly);
                }));
                throw;
            }
            catch (ComputerVerificationException)
            {
                // A computer-verification failure is handled here and not rethrown, so the caller
                // carries on while the queued message box and close run later.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    OpenMessageBox(Strings.account_msgNotReconizeTitle, Strings.account_msgDeletedComputer, true);
                    CloseApp(WindowCloseAction.HideOnly);
                }));
            }
        }
        public virtual void ShowSaveSet(SaveSetViewModelBase saveSet)
        {
        }

        abstract protected void ShowAccessView();
        abstract protected SearchViewModelBase CreateSearchViewModel();
        abstract protected bool CanSearch();

        public abstract VolumesViewModelBase CreateVolumesViewModel(IViewModelSelector modelSelector, RangeObservableCollection<ISelectionItem> selections, IRemotingSaveSet remotingSaveSet);

        public abstract AccountsViewModelBase CreateAccountsViewModel(IViewModelSelector modelSelector);

        public abstract SaveSetViewModelBase CreateSaveSetViewModel(long saveSetId, string saveSetName);

        public abstract ViewModelBase CreateSaveSetWizardViewModel(SaveSetType type, RangeObservableCollection<ISelectionItem> selections);

        public abstract void GotoDefaultView();

        #region Utils
        /// <summary>
        /// Open browser to go to the specified URL
        /// </summary>
        /// <param name="url">Target URL</param>
        private void GotoWeb(string url)
        {
            try
            {
                // Process.Start with a URL relies on the shell's default browser. If that throws
                // for any reason, the URL is handed to Internet Explorer directly.
                Process.Start(url);
            }
            catch
            {
                Process.Start(new ProcessStartInfo("IExplore.exe", url));
            }
        }

        private string GetWorkspaceUri(string relativePath)
        {
            IRemotingLocalApplicationPref applicationPref = RemotingClientInstance.LocalApplicationPref;

            // new Uri(base, relative) follows relative-URI rules: when UserURI does not end with
            // "/", its last path segment is replaced rather than extended.
            var baseUri = new Uri(applicationPref.UserURI);

            // With a relative path, the result is
            // {UserURI}/workspace/{UserWorkspace}/{relativePath}. Without one, it is the webclient
            // form {UserURI}/webclient/workspace/{UserWorkspace}/. The trailing slash keeps the
            // workspace segment when relativePath is resolved against it.
            if (!string.IsNullOrEmpty(relativePath))
            {
                baseUri = new Uri(baseUri, "workspace/" + applicationPref.UserWorkspace + "/");
                baseUri = new Uri(baseUri, relativePath);
            }
            else
            {
                baseUri = new Uri(baseUri, "webclient/workspace/" + applicationPref.UserWorkspace + "/");
            }
            return baseUri.AbsoluteUri;
        }

        

        public void SetRestrictedAccessTimer()
        {
            // Any pending countdown is stopped first, so each call restarts the full ten minutes
            // rather than adding a second timer.
            _restrictedAccessTimer?.Stop();
            // Arms only when the profile is marked restricted but full access is currently
            // granted, for example after the user has unlocked. The IsRestrictedAccess setter
            // calls this whenever it is set to false.
            if (RemotingClientInstance.UserInfo.UserProfile.IsRestrictedAccess && !IsRestrictedAccess)
            {
                //if timer not set, we set the timer that will activate restricted access in 10 minutes
                if (_restrictedAccessTimer == null)
                {
                    _restrictedAccessTimer = new Timer();
                    // TimeSpan(0, 10, 0) is ten minutes, so Interval is 600000 ms.
                    _restrictedAccessTimer.Interval = new TimeSpan(0, 10, 0).TotalMilliseconds;
                    _restrictedAccessTimer.AutoReset = false; // one time only for the moment until we start the timer
                    _restrictedAccessTimer.Elapsed += RemotingClientInstance_onRestrictedAccessTimer;
                }
                _restrictedAccessTimer.Start();

            }
        }

        private void RemotingClientInstance_onRestrictedAccessTimer(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler is moved
            // onto the UI dispatcher before the overridable OnRestrictedAccessTimer runs.
            Application.Current.Dispatcher.InvokeIfNeeded(() => OnRestrictedAccessTimer(e));
        }

        protected virtual void OnRestrictedAccessTimer(ElapsedEventArgs e)
        {
        }

        public void ActivateRestrictedAccess()
        {
            // The type pattern skips the update when UserInfo is null or the profile is not a
            // UserProfileAccess. Otherwise both the IsRestrictedAccess flag and the provider's
            // backup and restore rights are taken from the profile.
            if (RemotingClientInstance.UserInfo?.UserProfile is UserProfileAccess userProfileAccess)
            {
                IsRestrictedAccess = userProfileAccess.IsRestrictedAccess;
                FeaturePermission.PermissionProvider.SetRestrictedAccess(userProfileAccess.IsRestrictedAccess,
                    userProfileAccess.AuthorizeBackup, userProfileAccess.AuthorizeRestore);
            }
        }

        #endregion

        #region Application events handlers

        #region Chat handler
        /// <summary>
        /// Traduction of server events to user interface.
        /// </summary>
        /// <remarks>
        /// Must be invoked whithin the UI thread because some client of this event are GUI that throw a mismatched
        /// thread exception if the code is not executed within the UI thread.
        /// </remarks>
        /// <param name="e"></param>
        protected void RemotingClientOnUIMessageEvent(MessageEventArgs e)
        {
            Application.Current.Dispatcher.InvokeIfNeeded(() => ProcessMessageEvent(e));
        }
        #endregion
        #endregion

        #region Log events handlers

        protected void RemotingClientInstance_onRestartNeeded(object sender, EventArgs e)
        {
            // IsRestarting is raised before the message, so a disconnect that follows the server
            // restart does not also relaunch the client. The restart itself only runs when the
            // user presses OK.
            IsRestarting = true;
            ShowMessage("", Strings.error_appRestart, new System.Action(RestartServer), null);
        }
        protected void RemotingClientInstance_onDisconnected(object sender, EventArgs e)
        {
            // Only a logged-in session that is not already restarting reacts. The flag is set
            // before dispatching so that repeated disconnect events queue just one relaunch.
            if (IsLoginOK && !IsRestarting)
            {
                IsRestarting = true;
                Application.Current.Dispatcher.BeginInvokeIfNeeded(() =>
                {
                    // The launcher gets the current process id after /w, the entry assembly path
                    // after /c and the product name after /p. It runs without elevation, and the
                    // client then closes itself.
                    var args = $"/w:\"{Process.GetCurrentProcess().Id}\" /c:\"{ApplicationPath}\" /p:\"{ProductName}\"";
                    RunProcess(LauncherPath, args, false);
                    CloseApp(WindowCloseAction.HideOnly);
                });
            }
        }

        private void RemotingClientInstance_onNetworkShareCredentialsNeeded(object sender, NetworkShareCredentialsNeededEventArgs e)
        {
            Application.Current.Dispatcher.InvokeIfNeeded(() => OnNetworkShareCredentialsNeeded(e));
        }

        private void RemotingClientInstance_onUserValidationNeeded(object sender, UserValidationNeededEventArgs e)
        {
            // Unlike the other handlers, this uses a synchronous Invoke at Background priority, so
            // the remoting thread blocks until OnUserValidationNeeded has finished on the UI
            // thread.
            Application.Current.Dispatcher.Invoke(() => OnUserValidationNeeded(e), DispatcherPriority.Background);
        }

        protected virtual void OnNetworkShareCredentialsNeeded(NetworkShareCredentialsNeededEventArgs e)
        {
        }

        protected virtual void OnUserValidationNeeded(UserValidationNeededEventArgs e)
        {
        }

        #endregion

        #region Application actions
        /// <summary>
        /// Close the application
        /// </summary>
        /// <param name="closeAction">Action to do on close</param>
        public void CloseApp(WindowCloseAction closeAction)
        {
            // Only HideOnly tears down the tray icon, the shell listener, the configuration-update
            // subscriptions and the real client connection. Remoting errors during teardown are
            // swallowed so that closing always goes on. Every close action then notifies the
            // current view and raises OnCloseAppEvent.
            if (closeAction == WindowCloseAction.HideOnly)
            {
                _notifyIconService?.Dispose();
                _shellListener?.Dispose();
                try
                {
                    RemotingClientInstance.onCSUpdated -= RemotingClientInstance_onCSUpdate;
                    RemotingClientInstance.onCSSynchroConnected -= RemotingClientInstance_onCSSynchroConnected;
                    RemotingClientRealInstance.Disconnect();
                }
                catch //case of exceptions cathed to deal with the remoting
                {
                }
            }

            CurrentViewModel?.OnExit();

            if (OnCloseAppEvent != null)
            {
                Application.Current.Dispatcher.InvokeIfNeeded(() => OnCloseAppEvent.Invoke(this, new WindowCloseEventArgs { CloseAction = closeAction }));
            }
        }

        public bool ShowApp(bool showRestrictedAccessPopup)
        {
            ShowAppArg arg = new ShowAppArg();
            arg.ShowRestrictedAccessPopup = showRestrictedAccessPopup;

            // Subscribers report through arg.IsShown. With no subscriber the method returns
            // whatever value ShowAppArg starts with.
            OnShowApp?.Invoke(this, arg);

            return arg.IsShown;
        }

        /// <summary>
        /// Check if there are actives or pending transfer
        /// </summary>
        /// <returns>True : some transfer is active or pending, false : none</returns>
        public bool CheckActiveOrPendingTransfer()
        {
            try
            {
                // Any failure reads as "no transfer". A RemotingException also raises the
                // restart-needed event, which leads to the restart prompt in
                // RemotingClientInstance_onRestartNeeded.
                return RemotingClientInstance.CheckActiveOrPendingTransfer();
            }
            catch (Exception exception)
            {
                if (exception is RemotingException)
                {
                    RemotingClientInstance.RaiseOnRestartNeeded();
                }
            }

            return false;
        }
        #endregion

        #region Service properties

        public virtual SaveSetElement FirstSaveSetElement
        {
            get
            {
                // Returns the first save set whose name differs from the fixed identifier string,
                // or null when there is none.
                var saveSets = RemotingClientInstance.GetSaveSets(true);
                return saveSets.FirstOrDefault(s => s.Name != "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}");
            }
        }

        public virtual TransfersBaseViewModel TransfersViewModel
        {
            get => _currentTransfersViewModel;
            set
            {
                // This must be worked out before SetProperty replaces the field. Once the field is
                // assigned, CurrentViewModel can no longer be compared with the outgoing transfers
                // view model.
                bool transfersViewModelFinished = CurrentViewModel == _currentTransfersViewModel && value == null;
                // TransferInProgress is notified together with TransfersViewModel because it is
                // derived from it.
                if (SetProperty(ref _currentTransfersViewModel, value, nameof(TransfersViewModel),
                    nameof(TransferInProgress)))
                {
                    if (transfersViewModelFinished)
                    {
                        // Only do something if the _transfersViewModel is over and the current view model is the transfers 
                        if (SaveSetList.Count == 0)
                        {
                            ShowSaveSetWizard(null);
                        }
                        else
                        {
                            GotoDashboard();
                        }
                    }
                }
            }
        }
        public virtual bool TransferInProgress => TransfersViewModel != null && TransfersViewModel.InProgress;
        /// <summary>
        /// Empty when there is no transfers view model or no current transfer.
        /// </summary>
        public virtual string SaveSetNameInTransfer => TransfersViewModel?.CurrentTransfer != null ? TransfersViewModel.CurrentTransfer.SaveSetName : string.Empty;

        #endregion

        public bool IsLicenceOk
        {
            get => _isLicenceOk;
            set => SetProperty(ref _isLicenceOk, value, nameof(IsLicenceOk));
        }

        private static void WaitForService(TimeSpan waitTime)
        {
            // PoolServer returns a nullable bool. The loop keeps polling every 500 ms only while
            // the answer is null and the deadline has not passed. A false answer also ends the
            // loop through its condition. For the two minutes Init passes, that is at most about
            // 240 polls.
            bool? serviceStarted = null;
            DateTime endTime = DateTime.Now + waitTime;
            while (serviceStarted == null && DateTime.Now < endTime)
            {
                serviceStarted = RemotingClient.RemotingClient.PoolServer();
                if (serviceStarted == true)
                {
                    break;
                }

                Thread.Sleep(500);
            }
        }

        private bool ServiceIsStarted()
        {
            // The service name comes from the ServiceName app setting. Existence is checked by
            // matching that name against the DisplayName of installed services before the status
            // is read.
            var serviceName = System.Configuration.ConfigurationManager.AppSettings["ServiceName"];
            ServiceController service = new ServiceController(serviceName);
            try
            {
                if (!ServiceController.GetServices().Any(s => s.DisplayName == serviceName))//ensure service exist
                {
                    return false;
                }
                // A service that is still starting counts as started, because Init then waits for
                // it with WaitForService.
                return service.Status == ServiceControllerStatus.Running || service.Status == ServiceControllerStatus.StartPending;
            }
            catch(Exception ex)
            {
                Trace.Write(ex.Message);
                // return false if service not found to trigger an update in the next step
                return false;
            }
        }

        protected string LauncherPath
        {
            get
            {
                // The launcher executable is expected in the same folder as this assembly.
                return System.IO.Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "GarraLia.ServiceLauncher.exe");
            }
        }

        protected string ApplicationPath
        {
            get { return Assembly.GetEntryAssembly().Location; }
        }

        private void RunProcess(string fileName, string args, bool needElevation)
        {
            ProcessStartInfo start = new ProcessStartInfo();
            // The "runas" verb asks Windows for elevation. It is only applied when elevation is
            // requested and the OS is Vista or later.
            if (needElevation && ProcessLauncher.IsVistaOrAbove())
            {
                start.Verb = "runas";
            }

            start.FileName = fileName;
            start.Arguments = args;
            start.CreateNoWindow = true;
            start.ErrorDialog = true;
            try
            {
                // Launch failures, including the Win32Exception raised when the user declines
                // elevation, are swallowed. Callers go on to close the application either way.
                Process.Start(start);
            }
            catch
            {
            }
        }

        public virtual void RestartServer()
        {
            var serviceName = System.Configuration.ConfigurationManager.AppSettings["ServiceName"];
            // The launcher gets the service name after /s, plus the same /c and /p arguments as
            // the disconnect relaunch. It runs elevated, then the client closes.
            var args = $"/s:\"{serviceName}\" /c:\"{ApplicationPath}\" /p:\"{ProductName}\"";
            RunProcess(LauncherPath, args, true);
            CloseApp(WindowCloseAction.HideOnly);
        }

        private void RestartAfterUpdate(int processId)
        {
            try
            {
                // The launcher is copied to a Temp folder under the common application data folder
                // and run from there, so the original file is not held open while the update
                // replaces it.
                string restartLauncher = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarraLia", "Temp", "GarraLia.RestartLauncher.exe");

                try
                {
                    File.Copy(LauncherPath, restartLauncher, true);
                }
                catch (Exception ex)
                {
                    _container.Resolve<ILogger>()?.Error(ex,"error copying file "+LauncherPath+" to "+restartLauncher);
                    //We will try to launch the process from this place. Because we'll quit, it can be in use.
                }

                // Only the process id and the application path are passed, with no /p product
                // argument. The id comes from the Updated server message.
                string args = string.Format("/w:{0} /c:\"{1}\"", processId, ApplicationPath);
                RunProcess(restartLauncher, args, false);
            }
            catch
            {
            }

            // Reached whether or not the copy or the launch succeeded.
            CloseApp(WindowCloseAction.HideOnly);
        }

        public virtual void GotoView(ViewModelBase viewModel, MenuItems menuItem)
        {
            GotoView(viewModel, menuItem, MainWindowMenu.None);
        }

        public virtual void GotoView(ViewModelBase viewModel, MenuItems menuItem, MainWindowMenu menu)
        {
            // Calls from background threads are re-issued synchronously on the UI dispatcher, so
            // the view is switched before this returns.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => GotoView(viewModel, menuItem, menu));
                return;
            }

            // Nothing happens when the target is already current or LeaveCurrentViewModel returns
            // false. The menu selection changes before CurrentViewModel, so both move together.
            if (CurrentViewModel != viewModel && LeaveCurrentViewModel())
            {
                SelectMenuItem(menuItem, menu);
                CurrentViewModel = viewModel;
            }
        }

        public virtual void GotoLoginView()
        {
            // The window is shown without the restricted-access popup before the OAuth view is
            // selected.
            ShowApp(false);
            GotoView(_oAuthViewModel, MenuItems.None);
        }

        private void ShowSearchView()
        {
            SearchViewModelBase searchViewModel = CreateSearchViewModel();
            GotoView(searchViewModel, MenuItems.None, MainWindowMenu.Restore);
        }

        public void ShowStatusReport()
        {
            // The report is downloaded to StatusReport.html under a GarroTia folder in the roaming
            // application data, which is created if it is missing. The file is then opened with
            // the shell's default handler.
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"GarroTia");
            string path = Path.Combine(directory, @"StatusReport.html");

            IDialogService dialog = GetService<IDialogService>();

            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                RemotingClientInstance.DownloadConfigurationReport(path);

                Process.Start(path);
            }
            catch (CommunicationLostException)
            {
                dialog.ShowMessage(Strings.wait_connectionLost, Strings.menu_statusreport, MessageBoxButton.OK, MessageType.Warning);
            }
            catch (Exception exception)
            {
                dialog.ShowError(exception);
            }
        }

        public async void ExportConfigurationTemplate()
        {
            // Create and show model to check plan that will be exported
            PromptImportExportConfigBase importExportModel = new PromptImportExportConfigBase(
                RemotingClientInstance,
                RemotingClientInstance.GetSaveSets(true),
                null, true, null, null);

            IDialogService dialog = GetService<IDialogService>();

            bool? result = dialog.Show(importExportModel);

            if (result != null && result == true)
            {
                // Get encryption key if needed
                string encryptionKey = null;
                var encryptionKeyModel = _container.Resolve<PromptEncryptionKeyViewModel>();
                // The encryption key is asked for only when the configuration is exported. If that
                // prompt is cancelled, encryptionKey stays null and the export still goes ahead.
                if (importExportModel.ImportExportConfig)
                {
                   result = dialog.Show(encryptionKeyModel);

                    if (result != null && result == true)
                    {
                        encryptionKey = encryptionKeyModel.EncryptionKey;
                    }
                }

                // The folder dialog loops until it gets an accessible folder or is cancelled, and
                // network locations are allowed here.
                string directory = await OpenSelectFolderBoxAsync(string.Empty, saveSetName: string.Empty, canSelectNetworkLocation: true, Strings.export_location_select, Strings.select_folder_location);


                // The export file is named after the product with a ".config.dat" suffix, inside
                // the chosen folder.
                string path = Path.Combine(directory, ProductName + ".config.dat");

                try
                {
                    if (!string.IsNullOrEmpty(directory))
                    {
                        // Only save sets ticked in the dialog are exported.
                        var saveSets = importExportModel.ToImportExportSaveSets.Where(saveSet => saveSet.ImportExportSaveSet).Select(saveSet => saveSet.SaveSet).ToList();
                        RemotingClientInstance.ExportConfiguration(path, saveSets, importExportModel.ImportExportConfig, encryptionKey);

                        OpenMessageBox(Strings.export_config_title, string.Format(Strings.export_config_ok, path), true);
                    }
                }
                catch (System.Exception e)
                {
                    GetService<IDialogService>().ShowError(e, string.Format(Strings.export_config_ko, path), Strings.export_config_title);
                }
            }
        }

        public async void ImportConfigurationTemplate()
        {
            try
            {
                // Calm down the server during the import.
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
                IDialogService dialog = GetService<IDialogService>();

                // Check if a key is needed
                string encryptionKey = null;
                using (Stream stream = File.OpenRead(path))
                {
                    // A non-empty signature means the file is encrypted. The user is then asked
                    // for a key, which the prompt checks against this signature, and a cancel ends
                    // the import.
                    var signature = await RemotingClientInstance.GetEncryptionKeySignatureForImportConfigAsync(stream);
                    if (!string.IsNullOrEmpty(signature))
                    {
                        PromptCheckEncryptionKeyViewModel encryptionKeyModel = _container.Resolve<PromptCheckEncryptionKeyViewModel>();
                        encryptionKeyModel.EncryptionKeySignature = signature;
                        var result = dialog.Show(encryptionKeyModel);

                        if (result != null && result == true)
                        {
                            encryptionKey = encryptionKeyModel.EncryptionKey;
                        }
                        else
                        {
                            return;
                        }
                    }
                }


                // A second stream is opened so the import reads the file from the start. The first
                // stream was consumed by the signature check and disposed.
                using (Stream stream = File.OpenRead(path))
                {
                    IImportConfigResult configResult = await RemotingClientInstance.ImportConfigurationAsync(stream, encryptionKey);

                    // In import mode the dialog is given the imported save sets, configuration and
                    // custom applications, alongside the existing save sets and custom application
                    // names.
                    PromptImportExportConfigBase importExportModel = new PromptImportExportConfigBase(
                        RemotingClientInstance,
                        configResult.SaveSets,
                        RemotingClientInstance.GetSaveSets(true),
                        configResult.Config,
                        configResult.CustomApplications,
                        new List<string>(RemotingClientInstance.GetCustomApplications().Select(app => app.Name)));

                    var result = dialog.Show(importExportModel);
                    if (result != null && result == true)
                    {
                        using (GetService<ICursorService>().ShowWaitCursor())
                        {
                            // Only change save sets claimed by the user in the autoselect
                            List<SaveSetElement> saveSets = importExportModel.ToImportExportSaveSets
                                .Where(saveSet => saveSet.ImportExportSaveSet)
                                .Select(saveSet => saveSet.SaveSet)
                                .ToList();

                            // Only the save sets ticked in the dialog are applied.
                            RemotingClientInstance.SetImportedConfiguration(saveSets, importExportModel.ImportExportConfig, false, encryptionKey);

                            // A successful import is recorded as an Information event. A failure
                            // is recorded as an Error event carrying the exception message.
                            RemotingClientInstance.AddEvent(new ApplicationEvent
                            {
                                ReportId = string.Empty,
                                EventType = ApplicationEventType.ExportImport,
                                Timestamp = DateTime.Now,
                                SaveSetName = string.Empty,
                                Severity = ApplicationEventSeverity.Information,
                                Message = string.Empty
                            });

                            // LoadSaveSets rebuilds the SaveSets collection, and the dashboard is
                            // refreshed so that it matches the imported plans.
                            LoadSaveSets(); // Reload save set list in view model
                            DashBoardViewModel.Refresh(); // Reload dashboard in view model
                        }

                        OpenMessageBox(Strings.import_config_title, string.Format(Strings.import_config_ok, path), true);
                    }
                }
            }
            catch (Exception exception)
            {
                GetService<IDialogService>().ShowError(exception, Strings.import_config_ko, Strings.import_config_title);

                RemotingClientInstance.AddEvent(new ApplicationEvent
                {
                    ReportId = string.Empty,
                    EventType = ApplicationEventType.ExportImport,
                    Timestamp = DateTime.Now,
                    SaveSetName = string.Empty,
                    Severity = ApplicationEventSeverity.Error,
                    Message = exception.Message
                });
            }
            finally
            {
                RemotingClientInstance.ResumeAll();
            }
        }

        public void ResetForgottenPassword()
        {
            try
            {
                // The password reset targets the Restricted user profile. The confirmation dialog
                // is shown only if the reset call returns without throwing.
                RemotingClientInstance.ResetUserProfilePassword(UserProfile.Restricted);
                GetService<IDialogService>().ShowMessage(Strings.configuration_modify_administrator_lost_email,
                    Strings.configuration_restrictedaccess);
            }
            catch (Exception ex)
            {
                GetService<IDialogService>().ShowError(ex);
            }
        }
        #endregion

        #region Chat Actions

        private void ShowError(MessageEventArgs e)
        {
            
                // Shows the server's text and title as a warning with a single OK button.
                ServiceLocator.Current.GetInstance<IDialogService>().ShowMessage(e.Message, e.Title, MessageBoxButton.OK,
                        MessageType.Warning);
        }

        private void ProcessMessageEvent(MessageEventArgs messageEventArgs)
        {
            // Server messages without a title are shown under the product name.
            if (string.IsNullOrEmpty(messageEventArgs.Title))
            {
                messageEventArgs.Title = ProductName;
            }

            switch (messageEventArgs.MessageType)
            {
                // Can't launch the task : the laptop is on battery
                case MessageEventType.LaptopOnBattery:
                {
                    // Dialogs for these two cases are queued with BeginInvoke, so the handler
                    // returns while the dialog is still pending.
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                        ServiceLocator.Current.GetInstance<IDialogService>().ShowMessage(Strings.cant_launch_task_whileOnBattery, Strings.cant_launch_task_whileOnBattery_title,
                        MessageBoxButton.OK, MessageType.Warning)));
                }
                break;
                // Shutdown accepted
                case MessageEventType.ShutdownComputerRequest:
                {
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        var model = new ShutdownViewModel();
                        var result = GetService<IDialogService>().Show(model);

                        // Confirming the shutdown dialog tells the server to shut down now and
                        // closes the client. Any other result, including a closed dialog, aborts
                        // the shutdown.
                        if (result != null && result == true)
                        {
                            RemotingClientInstance.ShutdownNow();
                            CloseApp(WindowCloseAction.HideOnly);
                        }
                        else
                        {
                            RemotingClientInstance.ShutdownAbort();
                        }
                    }));
                }
                    break;

                // Warning
                case MessageEventType.Warning:
                // Error
                case MessageEventType.Error:
                {
                    ShowError(messageEventArgs);
                }
                break;

                // Fatal
                case MessageEventType.Fatal:
                {
                    // A fatal message is shown first and the client closes after it.
                    ShowError(messageEventArgs);
                    CloseApp(WindowCloseAction.HideOnly);
                }
                break;
                case MessageEventType.Updated:
                {
                    // The message text must hold a decimal process id, because Int32.Parse throws
                    // on anything else.
                    RestartAfterUpdate(Int32.Parse(messageEventArgs.Message));
                }
                break;

                case MessageEventType.UnauthorizedRestricted:
                {
                    // This error dialog has a 20-second timeout.
                    ServiceLocator.Current.GetInstance<IDialogService>().ShowMessage(messageEventArgs.Message,
                        Strings.title_operationUnpossible, MessageBoxButton.OK, MessageType.Error,
                        MessageBoxResult.OK, TimeSpan.FromSeconds(20));
                }
                    break;

                case MessageEventType.RestrictedPolicyChanged:
                    // A restricted-policy change only refreshes the status of the save sets
                    // already listed. Message types without a case here are ignored.
                    SaveSetList.UpdateSaveSetsStatus(false);
                    break;
            }
        }

        private void TrayNotify_DoubleClick(object sender, EventArgs e)
        {
            if (!_canShow)
            {
                return;
            }
            // The configuration is synchronised before the window is shown, but only if the
            // service is running.
            if (ServiceIsStarted())
            {
                RemotingClientInstance.SynchronizeConfiguration();
            }
            ShowApp(true);
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            if (CanExitApplication())
            {
                CloseApp(WindowCloseAction.HideOnly);
            }
            else
            {
                ShowMessage("", Strings.application_closewithpause);
            }
        }

        private void mnuHelp_Click(object sender, EventArgs e)
        {
            if (HelpCommand != null)
            {
                // The CanExecute result is not checked; Execute always runs the help action.
                HelpCommand.CanExecute(true);
                HelpCommand.Execute(null);
            }
        }

        private void TrayMouseMove(object sender, EventArgs e)
        {
            // The balloon tip carries the product name as title with an empty message.
            _notifyIconService.ShowBalloonTipMouseMove(new MessageEventArgs(ProductName, ""), this);
        }

        #endregion

        public virtual void Retry(ICommand retryCommand)
        {
            IsRetrying = true;

            // Relies on a derived class having assigned _retryViewModel. The command is stored
            // there for the retry view to run, and IsRetrying switches that view on.
            _retryViewModel.RetryCommand = retryCommand;
        }

        public void Authenticate()
        {
            AuthenticateSilently();
        }

        public void CheckLicence()
        {
            try
            {
                // Pro versions and configurations with CheckLicence off skip the check entirely.
                if (_softwareConfig.IsProVersion || !_softwareConfig.CheckLicence)
                {
                    // No licence needed
                    return;
                }

                var end = RemotingClientInstance.UserInfo.SubscriptionEndDate;
                // TimeSpan.Days truncates toward zero. For example, 30 days and 20 hours left
                // gives 30, which is not above 30, so the prompt is shown; 31 days left returns
                // early.
                var daysBeforeEnd = end.Subtract(DateTime.Now).Days;
                if (daysBeforeEnd > 30)
                {
                    // Nothing to warn,
                    return;
                }

                IsMustCloseSplashScreen = true;
                PromptLicenceViewModel prompt = new PromptLicenceViewModel(this, daysBeforeEnd);
                GetService<IDialogService>().Show(prompt);
                if (prompt.State == LicenceState.LICENCE_FINISHED)
                {
                    IsLicenceOk = false;
                    // Once the licence is finished, IsLicenceOk goes false. The client also closes
                    // only when the end date is more than 30 days past, for example -45 + 30 =
                    // -15, which is below zero.
                    if (daysBeforeEnd + 30 < 0)
                    {
                        // We have passed 30 days after the end of licence, we won't ask anymore to screen for renew
                        CloseApp(WindowCloseAction.HideOnly);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure during the check is shown later on the dispatcher and does not stop
                // the caller.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() => GetService<IDialogService>().ShowError(exception)));
            }
        }

        protected void AuthenticateSilently()
        {
            try
            {
                // A false result from silent authentication falls back to the login view.
                if (!_oAuthViewModel.AuthenticateSilently())
                {
                    GotoLoginView();
                }
            }
            catch (AuthenticationException)
            {
                // A bad password shows a message and then the login view. A maintenance error
                // closes the client straight away.
                ShowMessage(Strings.login_identify, Strings.login_badPassword);
                GotoLoginView();
            }
            catch (MaintenanceException)
            {
                CloseApp(WindowCloseAction.HideOnly);
            }
            catch(SuspendedAccountException)
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // The close is attached to the message's OK action, so the client stays open
                    // until the user acknowledges it.
                    ShowMessage(Strings.login_identify,
                        Strings.login_suspended_account, new System.Action(() => CloseApp(WindowCloseAction.HideOnly)), null);
                }));
            }
            catch (ComputerVerificationException)
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    OpenMessageBox(Strings.account_msgNotReconizeTitle, Strings.account_msgDeletedComputer, true);
                    CloseApp(WindowCloseAction.HideOnly);
                }));
            }
            catch (CommunicationLostException)
            {
                // A lost connection does not fail. It builds a command that runs this method again
                // and hands it to Retry, so the user can try once the connection is back.
                GarroTiaCommandDelegate retryCommand = new GarroTiaCommandDelegate();
                retryCommand.ExecuteTargets += AuthenticateSilently;

                Retry(retryCommand);
            }
            catch(Exception ex)
            {
                // Any other error is shown, then the client closes.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    GetService<IDialogService>().ShowError(ex);
                    CloseApp(WindowCloseAction.HideOnly);
                }));
            }
        }

        public bool Init(IUnityContainer container)
        {
            _container = container;
            bool started = false;
            
            if (!ViewModelCore.IsInDesignMode)
            {
                started = ServiceIsStarted();
            }

            // When the service is not running, the elevated launcher is started, the client
            // closes, and false tells the caller to stop.
            if (!started)
            {
                RestartServer();
                return false;
            }

            WaitForService(TimeSpan.FromMinutes(2));
            // The client waits up to two minutes for the service to answer before connecting.
            RemotingClientInstance.Connect();

            // The software configuration must be loaded before permissions are set up, because the
            // permission provider, the command predicates and the tray icon choice all read it.
            _softwareConfig = RemotingClientInstance.GetSoftwareConfiguration();
            // Init securityService
            FeaturePermission.PermissionProvider.Init(_softwareConfig, RemotingClientInstance.ServerApplicationPref.IsBackupPolicyMember);

            RemotingClientInstance.ProductName = ProductName;
            // The synchronisation handler unsubscribes itself after the first completed run. The
            // configuration-update subscriptions stay until CloseApp removes them.
            RemotingClientInstance.onSynchronisation += RemotingClientInstance_onSynchronisation;
            RemotingClientInstance.onCSUpdated += RemotingClientInstance_onCSUpdate;
            RemotingClientInstance.onCSSynchroConnected += RemotingClientInstance_onCSSynchroConnected;
            IsNotRemoteConfigurationMode = RemotingClientInstance.IsNotRemoteConfigurationMode;

            InitNotifyIconService();

            // Hook for derived classes, called last, after the tray icon exists and all events are
            // wired.
            MoreInit();

            return true;
        }

        protected virtual void MoreInit()
        {

        }

        private void InitNotifyIconService()
        {
            if (_softwareConfig.IsPersoVersion)
            {
                // For the perso version, the icon set is picked by the position of the lower-cased
                // editor name in ThemeData.Editors, so list entries must be lower case to match. A
                // name not in the list, index -1, falls through to the default icons.
                switch (ThemeData.Editors.ToList().IndexOf(EditorName.ToLower()))
                {
                    case 0:
                        // Editor-specific icon sets pass null for the sync animation and the
                        // disconnected icon. Only the default set supplies them.
                        _notifyIconService = new NotifyIconService(ThemeData.TeldazoImages.ApplicationIcon,
                            ThemeData.TeldazoImages.BackupAnimationIcons, ThemeData.TeldazoImages.RestoreAnimationIcons, null, null);
                        break;
                    case 1:

                        _notifyIconService = new NotifyIconService(ThemeData.DorrerelImages.ApplicationIcon,
                            ThemeData.DorrerelImages.BackupAnimationIcons, ThemeData.DorrerelImages.RestoreAnimationIcons, null, null);
                        break;
                    case 2:
                        _notifyIconService = new NotifyIconService(ThemeData.MinerexImages.ApplicationIcon,
                            ThemeData.MinerexImages.BackupAnimationIcons, ThemeData.MinerexImages.RestoreAnimationIcons, null, null);
                        break;
                }
            }

            if (_notifyIconService == null)
            {
                _notifyIconService = new NotifyIconService(ThemeData.Images.ApplicationIcon,
                    ThemeData.Images.BackupAnimationIcons, ThemeData.Images.RestoreAnimationIcons, ThemeData.Images.SyncAnimationIcons, ThemeData.Images.DisconnectedApplicationIcon);
            }

            if (!ViewModelCore.IsInDesignMode)
            {
                _notifyIconService.Open += TrayNotify_DoubleClick;
                _notifyIconService.Help += mnuHelp_Click;
                _notifyIconService.Quit += mnuExit_Click;
                _notifyIconService.MouseMove += TrayMouseMove;
            }

            // The icon service is registered in the container so that other components can resolve
            // the same instance.
            _container.RegisterInstance(_notifyIconService);
        }

        public string EditorName
        {
            get
            {
                // Read lazily from the "Publisher" local configuration key with a fixed default.
                // An empty result is not cached, so the key is read again on the next access.
                if (string.IsNullOrEmpty(_editorName))
                {
                    _editorName = RemotingClientInstance.GetLocalConfigurationKeyValue<string>("Publisher", "Raltezo");
                }
                return _editorName;
            }
            set
            {
                _editorName = value;
            }

        }

        #region Events handlers

        private void RemotingClientInstance_onSynchronisation(object sender, SynchronisationEventArgs e)
        {
            // Only a completed synchronisation counts. It applies the configured language, reloads
            // the save sets and rebuilds permissions. It then unsubscribes so this runs once, and
            // lets the tray open the window.
            if (e.Completed)
            {
                LanguageHelper.SetLanguage(RemotingClientInstance.GetLocalConfigurationKeyValue<string>("Language", null), true);

                LoadSaveSets();
                
                FeaturePermission.PermissionProvider.Init(_softwareConfig, RemotingClientInstance.ServerApplicationPref.IsBackupPolicyMember);

                RemotingClientInstance.onSynchronisation -= RemotingClientInstance_onSynchronisation;

                _canShow = true;
            }
        }
        private void RemotingClientInstance_onCSUpdate(object sender, CSUpdatedEventArgs e)
        {
            Application.Current.Dispatcher.InvokeIfNeeded(()=> OnCSUpdate(e));
        }

        protected virtual void OnCSUpdate(CSUpdatedEventArgs e)
        {

            if (e.Updated)
            {
                // The profile and server preferences are read once, before the reload, and
                // compared with the permission provider below.
                UserProfileAccess userProfileAccess = RemotingClientInstance.UserInfo?.UserProfile;
                IRemotingServerApplicationPref applicationPref = RemotingClientInstance.ServerApplicationPref;

                LanguageHelper.SetLanguage(RemotingClientInstance.GetLocalConfigurationKeyValue<string>("Language", null), true);

                LoadSaveSets();

                if (e.GoToDashboard)
                {
                    GotoDashboard();
                }

                DashBoardViewModel?.Refresh();

                _canShow = true;

                // Access is resynchronised only when the restricted flag, the backup right, the
                // restore right or the policy membership differs from what the provider holds. Any
                // difference moves the user to the dashboard.
                if (userProfileAccess != null &&
                    (IsRestrictedAccess != userProfileAccess.IsRestrictedAccess ||
                     FeaturePermission.PermissionProvider.Has(PermissionFeature.BackupAllowed) != userProfileAccess.AuthorizeBackup ||
                     FeaturePermission.PermissionProvider.Has(PermissionFeature.RestoreAllowed) != userProfileAccess.AuthorizeRestore ||
                     FeaturePermission.PermissionProvider.Has(PermissionFeature.ProWithPolicy) != applicationPref.IsBackupPolicyMember))
                {
                    // Setting IsRestrictedAccess to false here also restarts the restricted-access
                    // countdown through the property setter.
                    IsRestrictedAccess = RemotingClientInstance.UserInfo.UserProfile.IsRestrictedAccess;
                    FeaturePermission.PermissionProvider.SetRestrictedAccess(userProfileAccess.IsRestrictedAccess, userProfileAccess.AuthorizeBackup, userProfileAccess.AuthorizeRestore);
                    FeaturePermission.PermissionProvider.SetPolicy(_softwareConfig, applicationPref.IsBackupPolicyMember);

                    GotoDashboard();
                }

                _shellListener.IsEnabled = FeaturePermission.PermissionProvider.Has(PermissionFeature.FullAccess);

                // Forces WPF to re-evaluate every command's CanExecute against the updated
                // permissions.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void RemotingClientInstance_onCSSynchroConnected(object sender, CSSynchroConnectedArgs e)
        {
            Application.Current.Dispatcher.InvokeIfNeeded(()=>OnCSSynchroConnected(e));
        }

        protected virtual void OnCSSynchroConnected(CSSynchroConnectedArgs e)
        {

        }

        protected virtual void LoadSaveSets()
        {
            // Each reload builds a new SaveSets collection and raises SaveSetList, so bindings
            // pick up the new instance.
            _saveSets = new SaveSets(this, true);
            OnPropertyChanged(nameof(SaveSetList));
        }

        public SaveSets SaveSetList => _saveSets;

        #endregion

        public static bool ShowMainWindowTitle => true;

        public void ShowMessage(string title, string message)
        {
            ShowMessage(title, message, null, null);
        }

        public void ShowMessage(string title, string message, System.Action okAction, TimeSpan? timeout)
        {
            ShowMessage(title, message, okAction, timeout, MessageType.Standard);
        }

        public virtual void ShowMessage(string title, string message, System.Action okAction, TimeSpan? timeout, MessageType type)
        {
            // The OK-only dialog runs okAction when OK is the result. The shorter overloads pass
            // no action, no timeout and the Standard message type.
            var prompt = BasicMessageBoxViewModel.Create()
                .SetButtons(MessageBoxButton.OK)
                .SetTitle(title)
                .SetText(message)
                .SetTimeout(timeout)
                .SetMessageType(type)
                .AddAction(MessageBoxResult.OK, okAction);
            GetService<IDialogService>().Show(prompt);
        }

        public virtual MessageBoxReturnType OpenMessageBox(string title, string message, MessageType type)
        {
            var prompt = BasicMessageBoxViewModel.Create()
                .SetButtons(MessageBoxButton.YesNo)
                .SetTitle(title)
                .SetText(message)
                .SetMessageType(type);
            GetService<IDialogService>().Show(prompt);
            // Result values are mapped one to one. Anything else, such as a dialog closed without
            // a choice, counts as Cancel.
            switch (prompt.Result)
            {
                case MessageBoxResult.Cancel: return MessageBoxReturnType.Cancel;
                case MessageBoxResult.No: return MessageBoxReturnType.No;
                case MessageBoxResult.OK: return MessageBoxReturnType.Ok;
                case MessageBoxResult.Yes: return MessageBoxReturnType.Yes;
                default: return MessageBoxReturnType.Cancel;
            }
        }

        protected virtual MessageBoxReturnType OpenMessageBox(string title, string message, bool isOkOption, TimeSpan? timeout)
        {
            var prompt = BasicMessageBoxViewModel.Create()
                .SetButtons(isOkOption ? MessageBoxButton.OK : MessageBoxButton.OKCancel)
                .SetTitle(title)
                .SetText(message)
                .SetTimeout(timeout);
            GetService<IDialogService>().Show(prompt);
            switch (prompt.Result)
            {
                case MessageBoxResult.Cancel: return MessageBoxReturnType.Cancel;
                case MessageBoxResult.No: return MessageBoxReturnType.No;
                case MessageBoxResult.OK: return MessageBoxReturnType.Ok;
                case MessageBoxResult.Yes: return MessageBoxReturnType.Yes;
                default: return MessageBoxReturnType.Cancel;
            }
        }

        public MessageBoxReturnType OpenMessageBox(string title, string message, bool isOkOption)
        {
            return OpenMessageBox(title, message, isOkOption, null);
        }

        public MessageBoxReturnType OpenMessageBox(string title, string message)
        {
            return OpenMessageBox(title, message, false, null);
        }

        public virtual MessageBoxReturnType OpenPasswordChangeBox(string title, string user)
        {
            return MessageBoxReturnType.Ok;
        }

        /// <summary>
        /// Open a folder selecting component.
        /// </summary>
        /// <param name="currentPath">Path to currently selected folder.</param>
        /// <param name="canSelectNetworkLocation">Allows network path selection</param>
        /// <param name="title">Title of the selection window</param>
        /// <param name="caption">Caption</param>
        /// <returns>The path of the selected folder.</returns>
        public async Task<string> OpenSelectFolderBoxAsync(string currentPath, string saveSetName, bool canSelectNetworkLocation = false, string title = null, string caption = null)
        {
            IFolderDialogService folderDialogService = GetService<IFolderDialogService>();
            string path = currentPath;
            // The loop repeats until a usable folder is picked or the dialog is cancelled.
            // Cancelling returns currentPath unchanged. An empty path, or one the service reports
            // as NotAccessible, shows a warning and reopens the dialog.
            while (true)
            {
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
                else if (((await Task.Factory.StartNew(
                    () => RemotingClientInstance.GetFolderInfo(path))).FileSystemState & FileSystemState.NotAccessible) == FileSystemState.NotAccessible)
                {
                    validPath = false;
                }

                if (!validPath)
                {
                    GetService<IDialogService>().ShowMessage(Strings.invalid_folder_location, Strings.invalid_folder_location_title, MessageBoxButton.OK, MessageType.Warning);
                }
                else
                {
                    // When network locations are not allowed, a network path is refused with a
                    // warning and the dialog opens again.
                    if (!canSelectNetworkLocation && IOHelper.IsNetworkPath(path))
                    {
                        GetService<IDialogService>().ShowMessage(Strings.temppath_must_be_local, Strings.temppath_error_title, MessageBoxButton.OK, MessageType.Warning);
                        continue;
                    }

                    break;
                }
            }

            return path;
        }

        /// <summary>
        /// Open a file selecting component.
        /// </summary>
        /// <param name="currentPath">Path to currently selected file.</param>
        /// <returns>The path of the selected file.</returns>
        public virtual string OpenSelectFileBox(string currentPath)
        {
            return OpenSelectFileBox(currentPath, null);
        }

        public virtual string OpenSelectFileBox(string currentPath, string title)
        {
            IFileDialogService fileDialogService = GetService<IFileDialogService>();
            // The file dialog always starts with an empty path, whatever currentPath holds, and is
            // limited to .dat files.
            var path = string.Empty;
            fileDialogService.ShowOpen(ref path, "(*.dat)|*.dat", 0, title);
            return path;
        }


        /// <summary>
        /// Show the select computer componant
        /// </summary>
        /// <returns></returns>
        public SelectComputerViewModel OpenSelectComputerBox()
        {
            SelectComputerViewModel prompt = new SelectComputerViewModel(this);
            var dialogResult = GetService<IDialogService>().Show(prompt);
            // The prompt is returned only when the dialog result is true. False or null results
            // give null.
            if (dialogResult == true)
            {
                return prompt;
            }

            return null;
        }

        public event EventHandler<WindowCloseEventArgs> OnCloseAppEvent;
        public event EventHandler<ShowAppArg> OnShowApp;

        #region Tray events

        public void ShowTrayIconAnimation(OperationType operationType, bool stopAnimation)
        {
            // The stop flag takes priority; operationType only matters when an animation is
            // started. Both this and UpdateTrayIcon need the icon service created by Init.
            if (stopAnimation)
            {
                _notifyIconService.StopAnimation();
            }
            else
            {
                _notifyIconService.TrayIconAnimate(operationType);
            }
        }

        public void UpdateTrayIcon(bool connected)
        {
            _notifyIconService.UpdateTrayIcon(connected);
        }

        #endregion

        #region User dispatching methods

        public void StopRetrying()
        {
            IsRetrying = false;
        }

        /// <summary>
        /// Looks after unprocessed messages. Like when you dispatch UI asynchronous task and wait for this task to complete with
        /// a while loop you stop the response of the UI so you need to execute DoEvents to run pending events
        /// </summary>
        private static void DoEvents()
        {
            // The nested frame pumps the dispatcher queue. The Background-priority callback clears
            // Continue, so the frame exits once the higher-priority work already queued, such as
            // rendering, has run.
            var nestedFrame = new DispatcherFrame();

            // Dispatcher.CurrentDispatcher : is the same as calling DispatcherObject.Dispatcher from non-DispatcherObject
            var exitFrameOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate (object arg)
            {
                var frame = arg as DispatcherFrame;
                frame.Continue = false;
            }, nestedFrame);

            Dispatcher.PushFrame(nestedFrame);
        }

        public void Wait(string text)
        {
            // The text and flag are set before DoEvents, so the waiting overlay is drawn even if
            // the caller then blocks the UI thread.
            WaitingText = text;
            IsWaiting = true;
            DoEvents();
        }

        public string WaitingText
        {
            get => _waitingText;
            set
            {
                _waitingText = value;
                OnPropertyChanged(nameof(WaitingText));
            }
        }

        public bool IsWaiting
        {

            get => _isWaiting;
            set
            {
                _isWaiting = value;
                OnPropertyChanged(nameof(IsWaiting));
            }

        }

        public void StopWaiting()
        {
            IsWaiting = false;
        }
        #endregion

        /// <summary>
        /// Show the report in the web browser.
        /// </summary>
        /// <param name="reportGuid">Id of the report to open</param>
        public void OpenReport(string reportGuid)
        {
            // Built by plain concatenation, not by Uri resolution, so the report id follows
            // "/report/#/" after UserURI as given.
            var webReportUrl = RemotingClientInstance.LocalApplicationPref.UserURI + "/report/#/" + reportGuid;
            GotoWeb(webReportUrl);
        }

        private XElement GetFileFilter(FileFilter filter, IEnumerable<FileGroup> filegroups)
        {
            StringBuilder strFilter = new StringBuilder();

            // The text is assembled as include or exclude, target, criterion, operator and
            // operand, separated by spaces, and wrapped in a "Filter" element.
            if (filter.Exclude)
            {
                strFilter.Append(Strings.FileFilterType_Exclude);
            }
            else
            {
                strFilter.Append(Strings.FileFilterType_Include);
            }

            strFilter.Append(" ");

            switch (filter.Target)
            {
                case FilterTargetType.File:
                    strFilter.Append(Strings.FileFilterTargetType_File);
                    break;
                case FilterTargetType.Directory:
                    strFilter.Append(Strings.FileFilterTargetType_Directory);
                    break;
                case FilterTargetType.Any:
                    strFilter.Append(Strings.FileFilterTargetType_Any);
                    break;
            }

            strFilter.Append(" ");

            // Enum.Parse throws when the stored criterion name is not a FilterCriteria member.
            FilterCriteria criteria = (FilterCriteria)Enum.Parse(typeof(FilterCriteria), filter.Criteria);
            string operand = filter.Operand;

            switch (criteria)
            {
                case FilterCriteria.FileName:
                    strFilter.Append(Strings.FileFilterCriteria_FileName);
                    break;
                case FilterCriteria.LastWriteTime:
                    strFilter.Append(Strings.FileFilterCriteria_ModificationDate);
                    // For modification-date filters the operand holds ticks, which are turned into
                    // a short date string. For example, 0 ticks becomes 01/01/0001 in a US
                    // culture.
                    operand = new DateTime(Int64.Parse(filter.Operand)).ToShortDateString();
                    break;
                case FilterCriteria.Size:
                    strFilter.Append(Strings.FileFilterCriteria_Size);
                    break;
                case FilterCriteria.State:
                    strFilter.Append(Strings.FileFilterCriteria_State);
                    break;
                case FilterCriteria.Type:
                    strFilter.Append(Strings.FileFilterCriteria_Type);

                    FileGroup group = null;

                    // Free-text type filters are shown under the "other" group. Otherwise the
                    // group whose Id equals the operand is used, and its resource text, or its
                    // custom name when it has no resource key, replaces the operand.
                    if (filter.FreeTextOperand)
                    {
                        group = filegroups.FirstOrDefault(g => g.Id == "other");
                    }
                    else
                    {
                        group = filegroups.FirstOrDefault(g => g.Id == operand);
                    }

                    if (group != null)
                    {
                        operand = string.IsNullOrEmpty(group.ResourceKey) ?
                            group.CustomName : Strings.ResourceManager.GetString(group.ResourceKey);
                    }

                    break;
                default:

                    strFilter.AppendFormat("[FileFilterCriteria_{0}]", filter.Criteria);
                    break;
            }

            strFilter.Append(" ");

            // The operator text comes from a resource key built from the criterion and operator
            // names. A missing resource is written as the bracketed key.
            string sOperator = string.Format("FileFilterOperator_{0}_{1}", filter.Criteria, filter.Operator);

            string messageOperator = Strings.ResourceManager.GetString(sOperator);
            if (messageOperator == null)
            {
                strFilter.AppendFormat("[{0}]", sOperator);
            }
            else
            {
                strFilter.Append(messageOperator);
            }

            strFilter.Append(" ");
            strFilter.Append(operand);

            return new XElement("Filter", strFilter.ToString());
        }


        public bool BmrSaveSetAllowed
        {
            get => _BmrSaveSetAllowed;
            set
            {
                _BmrSaveSetAllowed = value;
                OnPropertyChanged(nameof(BmrSaveSetAllowed));
            }
        }

        public bool IsRestrictedAccess
        {
            // Restricted access is derived, not stored: it is true whenever the FullAccess
            // permission is missing.
            get => !FeaturePermission.PermissionProvider.Has(PermissionFeature.FullAccess);
            set
            {
                // Only a pro standalone install changes FullAccess. Change notification is raised,
                // and setting false arms the restricted-access timer, whether or not the
                // permission actually changed.
                if (FeaturePermission.PermissionProvider.Has(PermissionFeature.ProStandalone)) // must have pro standalone
                {
                    FeaturePermission.PermissionProvider.Set(PermissionFeature.FullAccess, !value);
                }
                OnPropertyChanged(nameof(IsRestrictedAccess));
                if (!value)
                {
                    SetRestrictedAccessTimer();
                }
            }
        }

        public bool SynchronizeConfiguration()
        {
            // When the service refuses to synchronise, a notice is shown and false is returned.
            if (RemotingClientInstance.SynchronizeConfiguration())
            {
                return true;
            }

            GetService<IDialogService>().ShowMessage( Strings.configuration_modifiedinserver, Strings.configuration_generaltitle);

            return false;
        }
    }
}
