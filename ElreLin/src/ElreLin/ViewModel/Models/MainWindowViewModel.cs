/*
 * Runs the main window of the client. A two-level menu maps each MainWindowMenu group to an
 * ordered list of MenuItems, and each item maps to a lazily created command. A command's handler
 * builds a child view model and passes it to the base class's GotoView together with the menu item
 * to highlight. Selecting a group runs the first item in it whose command can execute. The class
 * also decides the first view at startup, runs the reinstall and account check, handles Explorer
 * shell commands, answers user-validation and network-credential requests, and switches
 * restricted-access mode on and off. InitMenu must run before SelectedMenu is set, because the
 * setter reads _menuMap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.Common.Templates;
using GarraLia.Common.Templates.Controls;
using GarraLia.Common.Utils.Collections;
using GarraLia.Common.Utils.Extensions;
using GarraLia.RemotingClient;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.ShellExtensionHandler;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using GarraLia.Utils.IO;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.AccountsModel;
using GarraLia.ViewModel.Common.ConfigurationModel;
using GarraLia.ViewModel.Common.FeaturePermission;
using ElreLin.ViewModel.Models.AccountModel;
using ElreLin.ViewModel.Models.ConfigurationModel;
using Microsoft.Win32;

namespace ElreLin.ViewModel.Models
{
    /// <summary>
    /// Turns menu selections, shell requests and remoting events into view changes. Shared state
    /// such as TransfersViewModel, SaveSetList and CurrentViewModel comes from
    /// MainWindowViewModelBase and is read by many of the handlers below.
    /// </summary>
    public class MainWindowViewModel : MainWindowViewModelBase
    {
        /// <summary>
        /// Created on first read of DashBoardViewModel, under _dashboardSyncObj, and then reused
        /// for every later visit to the dashboard.
        /// </summary>
        private DashboardViewModelBase _dashboardViewModel;
        /// <summary>
        /// Each command field below is filled once by its property getter and then returned
        /// unchanged, so handlers are attached only once.
        /// </summary>
        private GarroTiaCommandDelegate _showSaveSetBackupList;
        private GarroTiaCommandDelegate _showReports;
        private GarroTiaCommandDelegate _showSaveSetWizard;
        private GarroTiaCommandDelegate _showBmrSaveSetWizard;
        private GarroTiaCommandDelegate _showRestoreCommand;
        private GarroTiaCommandDelegate _showProtectionConfigurationCommand;
        private GarroTiaCommandDelegate _showPerformanceConfigurationCommand;
        private GarroTiaCommandDelegate _showProfilesConfigurationCommand;
        private GarroTiaCommandDelegate _showFileGroupsConfigurationCommand;
        private GarroTiaCommandDelegate _showConnectionConfigurationCommand;
        private GarroTiaCommandDelegate _showTransfersCommand;
        private GarroTiaCommandDelegate _runDiagnosticCommand;
        private GarroTiaCommandDelegate _showStatusReportCommand;
        private GarroTiaCommandDelegate _showExecutionOptionsCommand;
        private GarroTiaCommandDelegate _showAlertsOptionsCommand;
        private GarroTiaCommandDelegate _showDisconnectedOptionsCommand;
        private GarroTiaCommandDelegate _showCustomApplicationsOptionsCommand;
        private GarroTiaCommandDelegate _showSystematicExtensionsOptionsCommand;
        /// <summary>
        /// Only SelectMenuItem writes this field; the SelectedMenu setter never assigns it
        /// directly.
        /// </summary>
        private MainWindowMenu _selectedMenu;
        /// <summary>
        /// The order inside each list matters: selecting a group runs its first executable item,
        /// and SelectMenuItem falls back to the first item when it gets none.
        /// </summary>
        private Dictionary<MainWindowMenu, List<MenuItems>> _menuMap;
        /// <summary>
        /// ExecuteMenuCommand and CanExecuteCommand look items up here. An item that has no entry
        /// gets null from the lookup, so it counts as not executable and is skipped.
        /// </summary>
        private Dictionary<MenuItems, ICommand> _menuCommands;
        private string _searchText;
        private bool _showRestrictedAccessPopup;
        private GarroTiaCommandDelegate _exportConfig;
        private GarroTiaCommandDelegate _importConfig;
        /// <summary>
        /// Set by DisplayReinstallWizard from the account test. For non-pro users, GotoFirstView
        /// opens Restore when this holds MenuItems.Restore.
        /// </summary>
        private MenuItems _menuItem;

        private MenuItems _selectedMenuItem = MenuItems.None;
        /// <summary>
        /// Lock object that keeps two threads reading DashBoardViewModel at the same time from
        /// creating two dashboards.
        /// </summary>
        private readonly object _dashboardSyncObj = new object();

        public MainWindowViewModel(string displayName)
            : base(displayName)
        {
            // Reading the command properties here creates the command instances, so the menu map
            // and any bindings share the same objects.
            InitMenu();

            // If RetryViewModel fails to build, the error is only logged and construction of the
            // window model goes on.
            try
            {
                _retryViewModel = new RetryViewModel(this);
            }
            catch (Exception ex)
            {
                RemotingClient.Log(ex.Message);
                RemotingClient.Log(ex.StackTrace);
            }
        }

        private void InitMenu()
        {
            // Groups hold one to seven items. Backup lists BackupsList first, so it opens by
            // default when a save set exists.
            _menuMap = new Dictionary<MainWindowMenu, List<MenuItems>>
            {
                { MainWindowMenu.Dashboard, new List<MenuItems> { MenuItems.Dashboard } },
                { MainWindowMenu.Backup, new List<MenuItems> { MenuItems.BackupsList, MenuItems.Backup, MenuItems.Backupbmr } },
                { MainWindowMenu.Restore, new List<MenuItems> { MenuItems.Restore } },
                { MainWindowMenu.Reports, new List<MenuItems> { MenuItems.Reports } },
                { MainWindowMenu.Configuration, new List<MenuItems>
                        {
                            MenuItems.Connection,
                            MenuItems.Protection,
                            MenuItems.FileGroups,
                            MenuItems.Performance,
                            MenuItems.Alert,
                            MenuItems.Execution,
                            MenuItems.Disconnected
                        }
                },
                { MainWindowMenu.Advanced, new List<MenuItems> { MenuItems.Profiles, MenuItems.CustomApplications, MenuItems.SystematicExtensions } },
                { MainWindowMenu.Status, new List<MenuItems> { MenuItems.Transfers } },
                { MainWindowMenu.Support, new List<MenuItems> { MenuItems.Attach, MenuItems.Contact } },
                { MainWindowMenu.Diagnostic, new List<MenuItems> { MenuItems.Diagnostic } },
            };

            // Attach and Contact get delegates built without a name or execute target.
            _menuCommands = new Dictionary<MenuItems, ICommand>
            {
                { MenuItems.Dashboard, ShowDashBoardCommand },
                { MenuItems.BackupsList, ShowSaveSetBackupListCommand },
                { MenuItems.Backup, ShowSaveSetWizardCommand },
                { MenuItems.Backupbmr, ShowBmrSaveSetWizardCommand },
                { MenuItems.Restore, ShowRestoreCommand },
                { MenuItems.Reports, ShowReportsCommand },
                { MenuItems.Profiles, ShowProfilesConfigurationCommand },
                { MenuItems.Protection, ShowProtectionConfigurationCommand },
                { MenuItems.Performance, ShowPerformanceConfigurationCommand },
                { MenuItems.FileGroups, ShowFileGroupsConfigurationCommand },
                { MenuItems.Connection, ShowConnectionConfigurationCommand },
                { MenuItems.Execution, ShowExecutionOptionsCommand },
                { MenuItems.Alert, ShowAlertsOptionsCommand },
                { MenuItems.Transfers, ShowTransfersCommand },
                { MenuItems.Attach, new GarroTiaCommandDelegate() },
                { MenuItems.Contact, new GarroTiaCommandDelegate() },
                { MenuItems.Diagnostic, RunDiagnosticCommand },
            };
        }

        /// <summary>
        /// The finally block puts the menu back on Dashboard even when the export throws. That
        /// selection still goes through the SelectedMenu checks, so it does nothing if Dashboard is
        /// already selected or the login is not OK.
        /// </summary>
        public ICommand ExportConfigCommand
        {
            get
            {
                if (_exportConfig == null)
                {
                    _exportConfig = new GarroTiaCommandDelegate(HistoryCommand.ExportConfig.ToString());
                    _exportConfig.ExecuteTargets += () =>
                    {
                        try
                        {
                            base.ExportConfigurationTemplate();
                        }
                        finally
                        {
                            SelectedMenu = MainWindowMenu.Dashboard;
                        }
                    };
                }
                return _exportConfig;
            }
        }

        /// <summary>
        /// Mirrors ExportConfigCommand: the import runs first, then the menu returns to Dashboard
        /// whatever the outcome.
        /// </summary>
        public ICommand ImportConfigCommand
        {
            get
            {
                if (_importConfig == null)
                {
                    _importConfig = new GarroTiaCommandDelegate(HistoryCommand.ImportConfig.ToString());
                    _importConfig.ExecuteTargets += () =>
                    {
                        try
                        {
                            base.ImportConfigurationTemplate();
                        }
                        finally
                        {
                            SelectedMenu = MainWindowMenu.Dashboard;
                        }
                    };
                }
                return _importConfig;
            }
        }

        /// <summary>
        /// The HistoryCommand name is passed to the delegate. The list is enabled only while
        /// IsSaveSetCreated is true, which for non-pro users also means a backup already exists.
        /// </summary>
        public ICommand ShowSaveSetBackupListCommand
        {
            get
            {
                if (_showSaveSetBackupList == null)
                {
                    _showSaveSetBackupList = new GarroTiaCommandDelegate(HistoryCommand.BackupListView.ToString());
                    _showSaveSetBackupList.CanExecuteTargets += () => IsSaveSetCreated;
                    _showSaveSetBackupList.ExecuteTargets += ShowSaveSetBackupListView;
                }
                return _showSaveSetBackupList;
            }
        }

        /// <summary>
        /// Reports follow the same IsSaveSetCreated rule as the backup list and Restore.
        /// </summary>
        public ICommand ShowReportsCommand
        {
            get
            {
                if (_showReports == null)
                {
                    _showReports = new GarroTiaCommandDelegate(HistoryCommand.ReportView.ToString());
                    _showReports.CanExecuteTargets += () => IsSaveSetCreated;
                    _showReports.ExecuteTargets += ShowReportsView;
                }
                return _showReports;
            }
        }

        /// <summary>
        /// Creating a save set is blocked while TransferInProgress is true. Every configuration
        /// command below uses the same guard.
        /// </summary>
        public ICommand ShowSaveSetWizardCommand
        {
            get
            {
                if (_showSaveSetWizard == null)
                {
                    _showSaveSetWizard = new GarroTiaCommandDelegate(HistoryCommand.SaveSet.ToString());
                    _showSaveSetWizard.CanExecuteTargets += () => !TransferInProgress;
                    _showSaveSetWizard.ExecuteTargets += ShowSaveSetWizard;
                }
                return _showSaveSetWizard;
            }
        }

        /// <summary>
        /// Same guard as the standard wizard. Only the save-set type passed to the wizard differs.
        /// </summary>
        public ICommand ShowBmrSaveSetWizardCommand
        {
            get
            {
                if (_showBmrSaveSetWizard == null)
                {
                    _showBmrSaveSetWizard = new GarroTiaCommandDelegate(HistoryCommand.SaveSetBmr.ToString());
                    _showBmrSaveSetWizard.CanExecuteTargets += () => !TransferInProgress;
                    _showBmrSaveSetWizard.ExecuteTargets += ShowBmrSaveSetWizard;
                }
                return _showBmrSaveSetWizard;
            }
        }

        /// <summary>
        /// Restore needs an existing save set, but not the absence of a transfer; ShowRestore
        /// redirects to Transfers itself when one is shown.
        /// </summary>
        public ICommand ShowRestoreCommand
        {
            get
            {
                if (_showRestoreCommand == null)
                {
                    _showRestoreCommand = new GarroTiaCommandDelegate(HistoryCommand.Restore.ToString());
                    _showRestoreCommand.CanExecuteTargets += () => IsSaveSetCreated;
                    _showRestoreCommand.ExecuteTargets += ShowRestore;
                }
                return _showRestoreCommand;
            }
        }

        public ICommand ShowProtectionConfigurationCommand
        {
            get
            {
                if (_showProtectionConfigurationCommand == null)
                {
                    _showProtectionConfigurationCommand = new GarroTiaCommandDelegate(HistoryCommand.Protection.ToString());
                    _showProtectionConfigurationCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showProtectionConfigurationCommand.ExecuteTargets += ShowProtectionConfiguration;
                }
                return _showProtectionConfigurationCommand;
            }
        }

        public ICommand ShowPerformanceConfigurationCommand
        {
            get
            {
                if (_showPerformanceConfigurationCommand == null)
                {
                    _showPerformanceConfigurationCommand = new GarroTiaCommandDelegate(HistoryCommand.Performance.ToString());
                    _showPerformanceConfigurationCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showPerformanceConfigurationCommand.ExecuteTargets += ShowPerformanceConfiguration;
                }
                return _showPerformanceConfigurationCommand;
            }
        }

        /// <summary>
        /// Enabled for every edition. ShowProfilesConfiguration decides whether the profiles view
        /// or the connection view opens.
        /// </summary>
        public ICommand ShowProfilesConfigurationCommand
        {
            get
            {
                if (_showProfilesConfigurationCommand == null)
                {
                    _showProfilesConfigurationCommand = new GarroTiaCommandDelegate(HistoryCommand.Profiles.ToString());
                    _showProfilesConfigurationCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showProfilesConfigurationCommand.ExecuteTargets += ShowProfilesConfiguration;
                }
                return _showProfilesConfigurationCommand;
            }
        }

        public ICommand ShowFileGroupsConfigurationCommand
        {
            get
            {
                if (_showFileGroupsConfigurationCommand == null)
                {
                    _showFileGroupsConfigurationCommand = new GarroTiaCommandDelegate(HistoryCommand.FileGroups.ToString());
                    _showFileGroupsConfigurationCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showFileGroupsConfigurationCommand.ExecuteTargets += ShowFileGroupsConfiguration;
                }
                return _showFileGroupsConfigurationCommand;
            }
        }

        public ICommand ShowConnectionConfigurationCommand
        {
            get
            {
                if (_showConnectionConfigurationCommand == null)
                {
                    _showConnectionConfigurationCommand = new GarroTiaCommandDelegate(HistoryCommand.Connection.ToString());
                    _showConnectionConfigurationCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showConnectionConfigurationCommand.ExecuteTargets += ShowConnectionConfiguration;
                }
                return _showConnectionConfigurationCommand;
            }
        }

        public ICommand ShowExecutionOptionsCommand
        {
            get
            {
                if (_showExecutionOptionsCommand == null)
                {
                    _showExecutionOptionsCommand = new GarroTiaCommandDelegate(HistoryCommand.Execution.ToString());
                    _showExecutionOptionsCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showExecutionOptionsCommand.ExecuteTargets += ShowExecutionOptions;
                }
                return _showExecutionOptionsCommand;
            }
        }

        public ICommand ShowAlertsOptionsCommand
        {
            get
            {
                if (_showAlertsOptionsCommand == null)
                {
                    _showAlertsOptionsCommand = new GarroTiaCommandDelegate(HistoryCommand.Alerts.ToString());
                    _showAlertsOptionsCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showAlertsOptionsCommand.ExecuteTargets += ShowAlertsOption;
                }
                return _showAlertsOptionsCommand;
            }
        }

        public ICommand ShowDisconnectedOptionsCommand
        {
            get
            {
                if (_showDisconnectedOptionsCommand == null)
                {
                    _showDisconnectedOptionsCommand = new GarroTiaCommandDelegate(HistoryCommand.Disconnected.ToString());
                    _showDisconnectedOptionsCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showDisconnectedOptionsCommand.ExecuteTargets += ShowDisconnectedOptions;
                }
                return _showDisconnectedOptionsCommand;
            }
        }

        public ICommand ShowCustomApplicationsOptionsCommand
        {
            get
            {
                if (_showCustomApplicationsOptionsCommand == null)
                {
                    _showCustomApplicationsOptionsCommand = new GarroTiaCommandDelegate(HistoryCommand.CustomApplications.ToString());
                    _showCustomApplicationsOptionsCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showCustomApplicationsOptionsCommand.ExecuteTargets += ShowCustomApplicationsOptions;
                }
                return _showCustomApplicationsOptionsCommand;
            }
        }

        public ICommand ShowSystematicExtensionsOptionsCommand
        {
            get
            {
                if (_showSystematicExtensionsOptionsCommand == null)
                {
                    _showSystematicExtensionsOptionsCommand = new GarroTiaCommandDelegate(HistoryCommand.SystematicExtensions.ToString());
                    _showSystematicExtensionsOptionsCommand.CanExecuteTargets += () => !TransferInProgress;
                    _showSystematicExtensionsOptionsCommand.ExecuteTargets += ShowSystematicExtensionsOptions;
                }
                return _showSystematicExtensionsOptionsCommand;
            }
        }

        /// <summary>
        /// No CanExecute condition is attached, so Transfers can always be opened, which the menu
        /// redirects depend on.
        /// </summary>
        public ICommand ShowTransfersCommand
        {
            get
            {
                if (_showTransfersCommand == null)
                {
                    _showTransfersCommand = new GarroTiaCommandDelegate(HistoryCommand.Transferts.ToString());
                    _showTransfersCommand.ExecuteTargets += ShowTransfers;
                }
                return _showTransfersCommand;
            }
        }

        /// <summary>
        /// Has no CanExecute condition; GotoDiagnosticView itself checks for active or pending
        /// transfers.
        /// </summary>
        public ICommand RunDiagnosticCommand
        {
            get
            {
                if (_runDiagnosticCommand == null)
                {
                    _runDiagnosticCommand = new GarroTiaCommandDelegate(HistoryCommand.DiagnosticView.ToString());
                    _runDiagnosticCommand.ExecuteTargets += GotoDiagnosticView;
                }
                return _runDiagnosticCommand;
            }
        }

        /// <summary>
        /// Only this command sets CheckConnection.
        /// </summary>
        public ICommand ShowStatusReportCommand
        {
            get
            {
                if (_showStatusReportCommand == null)
                {
                    _showStatusReportCommand = new GarroTiaCommandDelegate(HistoryCommand.SendReport.ToString());
                    _showStatusReportCommand.ExecuteTargets += ShowStatusReport;
                    _showStatusReportCommand.CheckConnection = true;
                }
                return _showStatusReportCommand;
            }
        }

        public override RetryViewModel RetryViewModel => _retryViewModel;

        /// <summary>
        /// Menu clicks go through here. The setter acts only for a group different from the current
        /// one, after login, and when at least one item of the group can execute. Example: Backup
        /// clicked with no save set and no transfer running; BackupsList fails IsSaveSetCreated and
        /// Backup passes, so the wizard opens. When any check fails, nothing changes and no
        /// notification is raised.
        /// </summary>
        public override MainWindowMenu SelectedMenu
        {
            get
            {
                return _selectedMenu;
            }
            set
            {
                List<MenuItems> values;
                if (value != _selectedMenu &&
                    IsLoginOK &&//no menu should be clickable before the user is logged in
                    _menuMap.TryGetValue(value, out values) &&
                    values.Any(CanExecuteCommand))
                {
                    // Any has just proved that a match exists, so this never returns the None
                    // default.
                    var menuItem = values.FirstOrDefault(CanExecuteCommand);
                    // The highlight is set before the command runs, so a handler that redirects,
                    // such as to Transfers, can override it with its own SelectMenuItem call.
                    SelectMenuItem(menuItem, value);
                    ExecuteMenuCommand(menuItem);
                }
            }
        }

        /// <summary>
        /// Changes only the item. The group in _selectedMenu is left as it is, unlike
        /// SelectMenuItem, which keeps both in step.
        /// </summary>
        public override MenuItems SelectedMenuItem
        {
            get { return _selectedMenuItem; }
            set
            {
                _selectedMenuItem = value;
                OnPropertyChanged(nameof(SelectedMenuItem));
            }
        }

        /// <summary>
        /// Stores the text and raises a notification; CanSearch and CreateSearchViewModel read the
        /// stored value.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        public bool ShowRestrictedAccessPopup
        {
            get { return _showRestrictedAccessPopup; }
            set
            {
                SetProperty(ref _showRestrictedAccessPopup, value, "ShowRestrictedAccessPopup");
            }
        }

        /// <summary>
        /// The lock makes the check and the creation a single step, so a call from a background
        /// thread cannot race the UI thread into building a second dashboard.
        /// </summary>
        public override DashboardViewModelBase DashBoardViewModel
        {
            get
            {
                lock (_dashboardSyncObj)
                {
                    return _dashboardViewModel ?? (_dashboardViewModel = new DashboardViewModel(this));
                }
            }
        }

        /// <summary>
        /// Runs the account test before save sets are loaded. _menuItem starts as Dashboard and is
        /// replaced by what TestAccount returns. The account dialog is shown only when the test
        /// returns Account. Only an explicit false result kills the app and skips the refresh; true
        /// or null carries on to reload save sets and synchronize configuration.
        /// </summary>
        public override void DisplayReinstallWizard()
        {
            _menuItem = MenuItems.Dashboard;
            // Closes the splash screen before a dialog may be shown.
            IsMustCloseSplashScreen = true;

            AccountsViewModelBase accountsViewModel = CreateAccountsViewModel(this);
            accountsViewModel.Init();
            _menuItem = accountsViewModel.TestAccount();
            if (_menuItem == MenuItems.Account)
            {
                // CreateAccountsViewModel in this class always returns an AccountsViewModel, so
                // the cast yields the same object.
                var result = GetService<IDialogService>().Show(accountsViewModel as AccountsViewModel);
                if (result != null && result.Value == false)
                {
                    CloseApp(WindowCloseAction.Kill);
                    return;
                }
            }
            RemotingClientInstance.RefreshSaveSets();
            RemotingClientInstance.SynchronizeConfiguration();
        }

        /// <summary>
        /// Re-applies sorting and filtering of the dashboard's save-set view. Calls from other
        /// threads are sent through Dispatcher.Invoke, which waits until the refresh has run on the
        /// UI thread.
        /// </summary>
        private void RefreshSaveSetList()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
                Application.Current.Dispatcher.Invoke(RefreshSaveSetList);
            else
            {
                CollectionViewSource.GetDefaultView(DashBoardViewModel.SaveSets).Refresh();
            }
        }

        /// <summary>
        /// Copies the current search text into the new view model and starts the search before
        /// returning it.
        /// </summary>
        protected override SearchViewModelBase CreateSearchViewModel()
        {
            SearchViewModel searchViewModel = new SearchViewModel(this) { SearchText = _searchText };
            searchViewModel.StartSearch();
            return searchViewModel;
        }

        protected override void MoreInit()
        {
            _oAuthViewModel = new OAuthViewModel(this);
        }

        /// <summary>
        /// Needs non-empty text and at least one save set. An empty string, a null list or an empty
        /// list all give false.
        /// </summary>
        protected override bool CanSearch()
        {
            return !string.IsNullOrEmpty(_searchText) && SaveSetList != null && SaveSetList.Any();
        }

        /// <summary>
        /// Command target without arguments; shows the list with no save set preselected.
        /// </summary>
        private void ShowSaveSetBackupListView()
        {
            ShowSaveSetBackupListView(null);
        }

        /// <summary>
        /// While a non-diagnostic transfer view model exists, the list is not opened. Transfers is
        /// shown instead, and the highlight is moved off BackupsList, which the SelectedMenu setter
        /// had just selected. The requested save set is applied after GotoView, onto the new list
        /// view model.
        /// </summary>
        private void ShowSaveSetBackupListView(SaveSetViewModel saveSet)
        {
            if (TransfersViewModel != null && !TransfersViewModel.IsDiagnostics)
            {
                GotoView(TransfersViewModel, MenuItems.Transfers);
                SelectMenuItem(MenuItems.Transfers);
                return;
            }

            BackupSaveSetListViewModel view = new BackupSaveSetListViewModel(this, SaveSetList);

            GotoView(view, MenuItems.BackupsList);

            if (saveSet != null)
                view.CurrentSaveSet = saveSet;
        }

        private void ShowSaveSetWizard()
        {
            ShowSaveSetWizard(null);
        }

        /// <summary>
        /// BMR wizards always start with no preselected items.
        /// </summary>
        private void ShowBmrSaveSetWizard()
        {
            GotoView(CreateSaveSetWizardViewModel(SaveSetType.Bmr, null), MenuItems.Backupbmr);
        }

        /// <summary>
        /// Also called by the shell handler, which passes the Explorer selection. Menu and startup
        /// paths pass null.
        /// </summary>
        public override void ShowSaveSetWizard(RangeObservableCollection<ISelectionItem> selections)
        {
            GotoView(CreateSaveSetWizardViewModel(SaveSetType.DEFAULT, selections), MenuItems.Backup);
        }

        /// <summary>
        /// Builds a fresh reports view from the current save-set list on every visit.
        /// </summary>
        private void ShowReportsView()
        {
            ReportsViewModel view = new ReportsViewModel(this, SaveSetList);
            GotoView(view, MenuItems.Reports);
        }

        /// <summary>
        /// Same transfer redirect as the backup list: a running non-diagnostic transfer takes over
        /// the Restore menu entry.
        /// </summary>
        private void ShowRestore()
        {
            if (TransfersViewModel != null && !TransfersViewModel.IsDiagnostics)
            {
                GotoView(TransfersViewModel, MenuItems.Transfers);
                SelectMenuItem(MenuItems.Transfers);
                return;
            }

            GotoView(new RestoreViewModel(this, SaveSetList), MenuItems.Restore);
        }

        private void ShowProtectionConfiguration()
        {
            GotoView(new ProtectionChangeViewModel(this), MenuItems.Protection);
        }

        private void ShowPerformanceConfiguration()
        {
            GotoView(new PerformanceOptionsViewModel(this), MenuItems.Performance);
        }

        /// <summary>
        /// Non-pro users are sent to the connection view, which also moves the highlight to
        /// Connection.
        /// </summary>
        private void ShowProfilesConfiguration()
        {
            if (IsProVersion)
                GotoView(new ProfilesChangeViewModel(this), MenuItems.Profiles);
            else
                ShowConnectionConfiguration();
        }

        private void ShowFileGroupsConfiguration()
        {
            GotoView(new FileGroupsChangeViewModel(this), MenuItems.FileGroups);
        }

        private void ShowConnectionConfiguration()
        {
            GotoView(new ConnectionChangeViewModel(this), MenuItems.Connection);
        }

        /// <summary>
        /// Shows whatever TransfersViewModel currently holds; ShowTransfer and GotoDiagnosticView
        /// are what replace it.
        /// </summary>
        private void ShowTransfers()
        {
            GotoView(TransfersViewModel, MenuItems.Transfers);
        }

        /// <summary>
        /// Diagnostics share the TransfersViewModel slot. When a transfer is active or pending, the
        /// existing view is shown instead. Otherwise a new DiagnosticViewModel replaces it, and the
        /// IsDiagnostics checks in ShowRestore and the backup list let those menus open while
        /// diagnostics are shown.
        /// </summary>
        public override void GotoDiagnosticView()
        {
            if (RemotingClientInstance.CheckActiveOrPendingTransfer())
            {
                GotoView(TransfersViewModel, MenuItems.Transfers);
                SelectMenuItem(MenuItems.Transfers);
                return;
            }

            TransfersViewModel = new DiagnosticViewModel(this);
            GotoView(TransfersViewModel, MenuItems.Diagnostic);
        }

        #region Configuration commands

        /// <summary>
        /// Remembers this window model as the place to return to, then swaps in the OAuth view.
        /// That view is built in MoreInit, which must have run before this event fires.
        /// </summary>
        protected override void RemotingClientInstance_onAuthenticationException(object sender, EventArgs e)
        {
            _oAuthViewModel.ComingFrom = this;
            CurrentViewModel = _oAuthViewModel;
        }

        /// <summary>
        /// Shell requests are dropped without a message when the user lacks the BackupConfiguration
        /// permission. Accepted ones are moved onto the UI thread before they are processed.
        /// </summary>
        protected override void ListenShellCommand(object sender, ShellEventArg e)
        {
            if (PermissionProvider.Has(PermissionFeature.BackupConfiguration))
                Application.Current.Dispatcher.InvokeIfNeeded(() => ProcessShellCommand(e.CommandType, e.Parameters));
        }

        /// <summary>
        /// Existing directories get a trailing separator and the Directory flag. Example: an
        /// existing folder C:\Data becomes "C:\Data\" with Directory|ReadOnly. A file, or a path
        /// that does not exist, stays unchanged and is marked ReadOnly only.
        /// </summary>
        private IList<ISelectionItem> CreateSelectionItem(IEnumerable<string> selectedItems)
        {
            List<ISelectionItem> selection = new List<ISelectionItem>();
            foreach (var i in selectedItems)
            {
                var currentPath = i;
                var attributes = FileAttributeType.ReadOnly;
                if (System.IO.Directory.Exists(i))
                {
                    currentPath = i.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())
                        ? i
                        : i + System.IO.Path.DirectorySeparatorChar;
                    attributes = FileAttributeType.Directory | FileAttributeType.ReadOnly;
                }
                selection.Add(new SelectionItem(currentPath, attributes));
            }
            return selection;
        }

        /// <summary>
        /// Process any shell command ex: from explorer
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        private void ProcessShellCommand(ShellCommandType command, IEnumerable<string> parameters)
        {
            // Checks run in a fixed order: edition, then every path's drive type, then
            // remote-configuration mode, then the command. A single bad path rejects the whole
            // selection.
            if (!IsProVersion)
                return;
            if (parameters.Any(parameter => !ValidateDriveType(parameter)))
            {
                ShowMessage(Strings.error_shell_selection_title, Strings.error_shell_selection);
                return;
            }
            // While configuration is driven remotely, the app is only brought forward; the
            // selection is ignored.
            if (!IsNotRemoteConfigurationMode)
            {
                ShowApp(false);
                return;
            }
            var selection = CreateSelectionItem(parameters);
            // Each action runs only when ShowApp returns true. Command types not listed here are
            // ignored.
            switch (command)
            {
                case ShellCommandType.AddToSaveset:
                    if (ShowApp(false))
                        ShowAddToSelectionDialog(selection);
                    break;
                case ShellCommandType.CreateNewSaveset:
                    if (ShowApp(false))
                        ShowSaveSetWizard(new RangeObservableCollection<ISelectionItem>(selection));
                    break;
            }
        }

        /// <summary>
        /// Network paths pass without a DriveInfo lookup. Local paths pass only on fixed, network
        /// or removable drives, so optical drives, RAM disks, unknown drives and drives with no
        /// root fail. Any exception, such as from a malformed path or an empty root, counts as
        /// invalid.
        /// </summary>
        private bool ValidateDriveType(string path)
        {
            try
            {
                if (IOHelper.IsNetworkPath(path)) return true;

                DriveInfo info = new DriveInfo(IOHelper.GetPathRoot(path));
                return info.DriveType.In(DriveType.Fixed, DriveType.Network, DriveType.Removable);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Items are added only when the dialog returns true, a save set was chosen and that save
        /// set has no pending transfer. The backup is launched after the items are added, and only
        /// when SaveNow was ticked.
        /// </summary>
        private void ShowAddToSelectionDialog(IList<ISelectionItem> selection)
        {
            PromptAddToSelection promptAddToSelectionViewModel = new PromptAddToSelection(this);
            bool? result = GetService<IDialogService>().Show(promptAddToSelectionViewModel);
            if (result == true && promptAddToSelectionViewModel.CurrentSaveSet != null && !promptAddToSelectionViewModel.CurrentSaveSet.CheckPendingTransfer())
            {
                promptAddToSelectionViewModel.CurrentSaveSet.AddToSelection(selection);
                if (promptAddToSelectionViewModel.SaveNow)
                    promptAddToSelectionViewModel.CurrentSaveSet.LaunchBackup();
            }
        }

        private void ShowExecutionOptions()
        {
            GotoView(new ExecutionOptionsViewModel(this), MenuItems.Execution);
        }

        private void ShowAlertsOption()
        {
            GotoView(new AlertsViewModel(this), MenuItems.Alert);
        }

        private void ShowDisconnectedOptions()
        {
            GotoView(new DisconnectedConfigurationViewModelBase(this, true), MenuItems.Disconnected);
        }

        private void ShowCustomApplicationsOptions()
        {
            GotoView(new CustomAppConfigurationViewModelBase(this), MenuItems.CustomApplications);
        }

        private void ShowSystematicExtensionsOptions()
        {
            GotoView(new SystematicExtConfigurationViewModelBase(this), MenuItems.SystematicExtensions);
        }

        #endregion Configuration commands

        private bool CanRunDiagnostic()
        {
            return TransfersViewModel == null;
        }

        /// <summary>
        /// Tells the base class that network locations may be selected.
        /// </summary>
        protected override bool AllowNetworkLocations => true;

        /// <summary>
        /// The base class gets the first chance. The credentials dialog opens only when it left the
        /// request unhandled, and its result is not read here.
        /// </summary>
        protected override void OnNetworkShareCredentialsNeeded(NetworkShareCredentialsNeededEventArgs e)
        {
            base.OnNetworkShareCredentialsNeeded(e);
            if (!e.Handled)
            {
                PromptCredentialsViewModel promptCredentialsViewModel = new PromptCredentialsViewModel(e);
                GetService<IDialogService>().Show(promptCredentialsViewModel);
            }
        }

        /// <summary>
        /// The stored preference first gives a silent answer. The dialog can then replace that
        /// answer, and a true result is the only way to allow the action. After Save, if "don't ask
        /// again" is now set, the answer is stored as the new default. Example: the user clicks No
        /// and ticks the box, so DontDoAction becomes true and later requests are denied without a
        /// dialog.
        /// </summary>
        protected override void OnUserValidationNeeded(UserValidationNeededEventArgs e)
        {
            base.OnUserValidationNeeded(e);
            if (!e.Handled)
            {
                IRemotingServerApplicationPref pref = RemotingClientInstance.ServerApplicationPref;
                ValidationParameter parameter = ValidationParameter.Find(e.ActionToValidate);
                e.ActionAllowed = !parameter.DontDoActionGetter(pref);
                // The event is marked handled at this point, whether or not a dialog follows.
                e.Handled = true;

                if (!parameter.DontDisplayMessageGetter(pref))
                {
                    BackupMessageBoxViewModel backupMessageBoxViewModel = new BackupMessageBoxViewModel(this)
                    {
                        DialogTitle = parameter.Title,
                        Message = parameter.Message,
                        MessageType = parameter.MessageType,
                        DontDisplayMessage = Strings.networkLimitation_DontAskAgain,
                        LeftText = Strings.messageBox_yes,
                        RightText = Strings.messageBox_no,
                        PreferenceGetter = parameter.DontDisplayMessageGetter,
                        PreferenceSetter = parameter.DontDisplayMessageSetter,
                        DefaultResult = e.DefaultResult,
                    };
                    // Uses the parameter's timeout; DefaultResult supplies the answer used when
                    // the dialog closes without a choice.
                    backupMessageBoxViewModel.SetTimeout(parameter.Timeout);
                    e.ActionAllowed = GetService<IDialogService>().Show(backupMessageBoxViewModel) == true;
                    // Save runs before the preference is read again, so the check below sees the
                    // box as just ticked or cleared.
                    backupMessageBoxViewModel.Save();
                    if (parameter.DontDisplayMessageGetter(pref))
                    {
                        parameter.DontDoActionSetter(pref, !e.ActionAllowed);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every open dialog and returns to the dashboard before restricted access is
        /// switched on, so no editing view stays open.
        /// </summary>
        protected override void OnRestrictedAccessTimer(ElapsedEventArgs e)
        {
            CloseAllDialogs();
            ActivateRestrictedAccess();
        }

        /// <summary>
        /// Closes every DialogWindow except the main window and sets the main window's
        /// ModalPopupCount to 0, because those dialogs were closed from here. It then cancels
        /// unsaved changes in the current view and returns to the dashboard.
        /// </summary>
        private void CloseAllDialogs()
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (!Equals(w, Application.Current.MainWindow) && w is DialogWindow)
                {
                    w.Close();
                }
            }
            var mainWindow = Application.Current.MainWindow as GlassWindow;
            if (mainWindow != null)
            {
                mainWindow.ModalPopupCount = 0;
            }
            CurrentViewModel?.CancelChanges();
            GotoDashboard();
        }

        /// <summary>
        /// A connection closes open dialogs and enters remote-configuration mode. A disconnection
        /// only sets IsNotRemoteConfigurationMode back to true.
        /// </summary>
        protected override void OnCSSynchroConnected(CSSynchroConnectedArgs e)
        {
            if (e.Connected)
            {
                CloseAllDialogs();
            }
            IsNotRemoteConfigurationMode = !e.Connected;
        }

        /// <summary>
        /// BmrSaveSetAllowed is set before anything that can throw. Non-pro users go to Restore or
        /// the dashboard depending on the account test. Pro users go, in order of priority:
        /// backup-policy members to the dashboard, a first diagnostic run to diagnostics, no save
        /// sets to the wizard, and everyone else to the dashboard.
        /// </summary>
        public override void GotoFirstView()
        {
            BmrSaveSetAllowed = IsProVersion;
            try
            {
                base.GotoFirstView();
                if (!IsProVersion)
                {
                    if (_menuItem == MenuItems.Restore)
                        ShowRestore();
                    else
                        GotoDashboard();
                }
                else if (RemotingClientInstance.ServerApplicationPref.IsBackupPolicyMember)
                    GotoDashboard();
                else if (RemotingClientInstance.LocalApplicationPref.IsDiagnosticFirstRun)
                    GotoDiagnosticView();
                else if (RemotingClientInstance.SaveSets.Count == 0)
                    ShowSaveSetWizard();
                else
                    GotoDashboard();
            }
            catch (Exception ex)
            {
                RemotingClient.Log(ex.Message);
                RemotingClient.Log(ex.StackTrace);
            }
            try
            {
                // The timer and restricted access start after the first view is handled, even when
                // showing it failed. The catch below logs every failure, so an exception in any
                // step skips the steps after it.
                InitBackupStatusTimer();
                ActivateRestrictedAccess();
                PromptRestrictedAccess();
            }
            catch (Exception ex)
            {
                //exceptions may not be handled here
                RemotingClient.Log(ex.Message);
                RemotingClient.Log(ex.StackTrace);
            }
        }

        /// <summary>
        /// The argument must be a SaveSetViewModel; any other subtype throws InvalidCastException
        /// here.
        /// </summary>
        public override void ShowSaveSet(SaveSetViewModelBase saveSet)
        {
            ShowSaveSetBackupListView((SaveSetViewModel)saveSet);
        }

        /// <summary>
        /// Passes this window model as owner and null as the last argument, whatever modelSelector
        /// holds.
        /// </summary>
        public override VolumesViewModelBase CreateVolumesViewModel(IViewModelSelector modelSelector, RangeObservableCollection<ISelectionItem> selections, IRemotingSaveSet remotingSaveSet)
        {
            return new VolumesViewModel(this, remotingSaveSet, selections, null);
        }

        public override AccountsViewModelBase CreateAccountsViewModel(IViewModelSelector modelSelector)
        {
            return new AccountsViewModel(this);
        }

        public override SaveSetViewModelBase CreateSaveSetViewModel(long saveSetId, string saveSetName)
        {
            return new SaveSetViewModel(saveSetId, saveSetName, this);
        }

        public override ViewModelBase CreateSaveSetWizardViewModel(SaveSetType type, RangeObservableCollection<ISelectionItem> selections)
        {
            return new SaveSetWizardViewModel(this, type, selections);
        }

        /// <summary>
        /// The default view is the dashboard, which GotoDashboard may in turn replace when no save
        /// set exists.
        /// </summary>
        public override void GotoDefaultView()
        {
            GotoDashboard();
        }

        /// <summary>
        /// Starts the backup status timer in the remoting client with true as its argument.
        /// </summary>
        protected void InitBackupStatusTimer()
        {
            RemotingClientInstance.InitBackupStatusTimer(true);
        }

        /// <summary>
        /// ShowRestrictedAccessPopup is true while the dialog is open, so a second call made
        /// meanwhile returns early. When the dialog is confirmed, restriction is switched on only
        /// if at least one save set exists, and the credentials are sent to the client either way.
        /// Configuration is saved only if a choice was made. The flag is cleared even when the
        /// dialog is cancelled.
        /// </summary>
        public void PromptRestrictedAccess()
        {
            if (ShowRestrictedAccessPopup || !IsNotRemoteConfigurationMode)
                return; // restricted mode is already on by the choice of admin, pop up not needed
            if (NeedToDisplayRestrictedAccessPopup)
            {
                ShowRestrictedAccessPopup = true;
                PromptRestrictedAccessViewModel vm = new PromptRestrictedAccessViewModel(this) { Mode = PromptRestrictedAccessMode.CreateAlert };
                bool? res = GetService<IDialogService>().Show(vm);
                if (res == true)
                {
                    bool save = false;
                    if (vm.RestrictedAccessToActivate)
                    {
                        save = true;
                        IsRestrictedAccess = RemotingClientInstance.SaveSets.Count > 0;
                        UserProfileAccess restriction = RemotingClientInstance.UserInfo.UserProfile;
                        // The permission provider receives the backup and restore rights taken
                        // from the user's profile.
                        PermissionProvider.SetRestrictedAccess(IsRestrictedAccess, restriction.AuthorizeBackup, restriction.AuthorizeRestore);
                        RemotingClientInstance.SetUserProfileAccess(true, vm.AdministratorEmail, vm.Password, false, false);
                    }

                    if (vm.DontDisplayMessageChecked)
                    {
                        save = true;
                        RemotingClientInstance.SetPreferencesDontDisplayRestrictedAccessMessage(true);
                    }

                    if (save) RemotingClientInstance.SaveConfiguration();
                }
                ShowRestrictedAccessPopup = false;
            }
        }

        /// <summary>
        /// The popup is needed only for a pro user who has not muted it, is not already restricted
        /// and is not a backup-policy member.
        /// </summary>
        public bool NeedToDisplayRestrictedAccessPopup => !RemotingClientInstance.LocalApplicationPref.DontDisplayRestrictedAccessMessage
                && !RemotingClientInstance.UserInfo.UserProfile.IsRestrictedAccess
                && !RemotingClientInstance.ServerApplicationPref.IsBackupPolicyMember
                && IsProVersion;

        /// <summary>
        /// Does nothing until user info and a profile are loaded. Switching restriction on needs no
        /// prompt. Switching it off requires the dialog to return true; on cancel, a forgotten
        /// passphrase starts a password reset.
        /// </summary>
        protected override void ShowAccessView()
        {
            IUserInfo userInfo = RemotingClientInstance.UserInfo;
            if (userInfo == null || userInfo.UserProfile == null) return;

            if (!IsRestrictedAccess)
            {
                if(CurrentViewModel as TransfersBaseViewModel == null)//Do not loose the scanning progresssion viewmodel
                    CurrentViewModel = null;
                // Since IsRestrictedAccess was false at this point, the flip always sets it to
                // true.
                IsRestrictedAccess = !IsRestrictedAccess;
                GotoDashboard();
                return;
            }

            PromptRestrictedAccessViewModel vm = new PromptRestrictedAccessViewModel(this) { Mode = PromptRestrictedAccessMode.Desactivate, AdministratorEmail = userInfo.UserProfile.AdministratorEmail };
            var res = GetService<IDialogService>().Show(vm);
            if (res == true)
            {
                IsRestrictedAccess = !IsRestrictedAccess;
            }
            else
            {
                if (vm.IsPassphaseForgotten)
                {
                    ResetForgottenPassword();
                }
            }
        }

        /// <summary>
        /// Refreshes the list first so the emptiness check sees current data. With no save sets,
        /// backup-policy members get the connection view and everyone else gets the save-set
        /// wizard, so the dashboard is never shown empty.
        /// </summary>
        public override void GotoDashboard()
        {
            RefreshSaveSetList();
            if (SaveSetList != null && SaveSetList.Any())
                GotoView(DashBoardViewModel, MenuItems.Dashboard);
            else
            {
                if (RemotingClientInstance.ServerApplicationPref.IsBackupPolicyMember)
                    GotoView(new ConnectionChangeViewModel(this), MenuItems.Connection);
                else
                    ShowSaveSetWizard();
            }
        }

        /// <summary>
        /// Reading DashBoardViewModel creates the dashboard if needed before the update check is
        /// forwarded to it.
        /// </summary>
        public override void CheckForUpdateAutomatic()
        {
            if (DashBoardViewModel != null)
            {
                DashBoardViewModel.CheckForUpdateAutomatic();
            }
        }

        #region Menu

        /// <summary>
        /// Keeps group and item consistent without running any command and without the login check
        /// of the SelectedMenu setter. Example: SelectMenuItem(MenuItems.Transfers) finds the
        /// Status group. SelectMenuItem(None, Configuration) picks Connection, the first item of
        /// that group.
        /// </summary>
        public override void SelectMenuItem(MenuItems menuItem, MainWindowMenu menu = MainWindowMenu.None)
        {
            if (menu == MainWindowMenu.None)
            {
                menu = _menuMap.Where(kvp => kvp.Value.Contains(menuItem)).Select(kvp => kvp.Key).FirstOrDefault();
            }
            else if (menuItem == MenuItems.None && _menuMap.TryGetValue(menu, out List<MenuItems> values))
            {
                menuItem = values.FirstOrDefault();
            }
            _selectedMenu = menu;
            _selectedMenuItem = menuItem;

            // Both notifications are raised together, after both fields are set, so bindings never
            // see a group paired with an item from another group.
            OnPropertyChanged(nameof(SelectedMenu));
            OnPropertyChanged(nameof(SelectedMenuItem));
        }

        private void ExecuteMenuCommand(MenuItems menuItem)
        {
            // An item with no command is skipped. A command that cannot execute at this moment is
            // also skipped, without any message.
            ICommand command = _menuCommands.GetValueOrDefault(menuItem);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        private bool CanExecuteCommand(MenuItems menuItem)
        {
            ICommand command = _menuCommands.GetValueOrDefault(menuItem);
            return command != null && command.CanExecute(null);
        }
        #endregion

        #region Show

        /// <summary>
        /// A finished transfer clears the shared TransfersViewModel, which ends the Transfers
        /// redirects in Restore and the backup list. A running one gets a new transfers view model
        /// for its operation type. Either way the Transfers view is shown next.
        /// </summary>
        public override void ShowTransfer(ProgressionViewModel progressionViewModel)
        {
            if (progressionViewModel.Finished)
            {
                TransfersViewModel.CurrentTransfer = null;
                TransfersViewModel = null;
            }
            else
            {
                TransfersViewModel = new TransfersBaseViewModel(this, progressionViewModel.OperationType);
                TransfersViewModel.CurrentTransfer = progressionViewModel;
            }
            ShowTransfers();
        }

        /// <summary>
        /// IsSaveSetCreated is computed, not stored, so it is notified explicitly here for bindings
        /// that depend on it.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            OnPropertyChanged(nameof(IsSaveSetCreated));
        }

        /// <summary>
        /// Pro users need any save set. Non-pro users also need the first save set to have at least
        /// one backup entry. Example: a non-pro user with one save set and empty BackupsInfos gets
        /// false, which keeps the backup list, Reports and Restore disabled.
        /// </summary>
        public override bool IsSaveSetCreated
        {
            get
            {
                bool value = (SaveSetList != null && SaveSetList.Any());
                if (!IsProVersion)
                {
                    value = value && SaveSetList[0].BackupsInfos != null && SaveSetList[0].BackupsInfos.Any();
                }
                return value;
            }
        }
        #endregion
    }
}
