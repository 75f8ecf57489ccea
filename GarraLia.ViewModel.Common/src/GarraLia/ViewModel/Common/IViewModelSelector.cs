/*
 * Defines the shell services the view models depend on. These are the remoting clients, dialogs
 * and file pickers, tray icon control, retry and wait overlays, transfer checks, navigation
 * between views, factories for save set and account view models, and licence and restricted-access
 * state. The view models here reach the server only through RemotingClientInstance. For example,
 * the licence prompt reads LocalApplicationPref from it, and the accounts screen lists, creates
 * and updates computers with it. On unrecoverable errors they call CloseApp with
 * WindowCloseAction.Cancel.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GarraLia.Common.Utils.Collections;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.ViewModel.Common.AccountsModel;
using GarraLia.Common.Service;

namespace GarraLia.ViewModel.Common
{
    public interface IViewModelSelector
    {
        /// <summary>
        /// The client that the view models in this document call for every server operation.
        /// RemotingClientRealInstance is a second, separate property of the same type.
        /// </summary>
        IRemotingClient RemotingClientInstance { get; set; }
        IRemotingClient RemotingClientRealInstance { get; set; }
        /// <summary>
        /// The view model shown in the main window. The GotoView and Goto* methods below change
        /// what is displayed.
        /// </summary>
        ViewModelBase CurrentViewModel { get; set; }
        bool IsLoginOK { get; set; }
        bool IsRestarting { get; set; }
        string ProductName { get; set; }
       
        /// <summary>
        /// Read-only; CheckActiveOrPendingTransfer and SaveSetNameInTransfer give related transfer
        /// information.
        /// </summary>
        bool TransferInProgress { get; }
		
        #region Messagebox
        /// <summary>
        /// These overloads block for an answer and return it as a MessageBoxReturnType. The
        /// variants add an OK-only choice or a message type.
        /// </summary>
        MessageBoxReturnType OpenMessageBox(string title, string message);

        MessageBoxReturnType OpenMessageBox(string title, string message, bool isOkOption);

        /// <summary>
        /// Uses the same return type as the message boxes, so callers can test for Ok or Cancel.
        /// </summary>
        MessageBoxReturnType OpenPasswordChangeBox(string title, string user);

        MessageBoxReturnType OpenMessageBox(string title, string message, MessageType type);
        #endregion
		
        #region Show
        void ShowMessage(string title, string message);

        void ShowMessage(string title, string message, Action okAction, TimeSpan? timeout);

        /// <summary>
        /// okAction, timeout and msgType are optional. The two shorter overloads above cover the
        /// common cases with fewer arguments.
        /// </summary>
        void ShowMessage(string title, string message, Action okAction = null, TimeSpan? timeout = null, MessageType msgType = MessageType.Standard);

        /// <summary>
        /// Asynchronous, unlike the file pickers below, so callers await the chosen path. Network
        /// locations are refused unless canSelectNetworkLocation is true.
        /// </summary>
        Task<string> OpenSelectFolderBoxAsync(string currentPath, string saveSetName, bool canSelectNetworkLocation = false, string title=null, string caption=null);

        string OpenSelectFileBox(string currentPath);

        string OpenSelectFileBox(string currentPath, string title);
        #endregion

        #region Animate Tray
        /// <summary>
        /// The accounts screen passes WindowCloseAction.Cancel after showing an error or when the
        /// user declines to reassociate the computer.
        /// </summary>
        void CloseApp(WindowCloseAction closeAction);

        /// <summary>
        /// stopAnimation selects between starting and ending the animation for the given operation
        /// type.
        /// </summary>
        void ShowTrayIconAnimation(OperationType operationType, bool stopAnimation);

        void UpdateTrayIcon(bool connected);
        #endregion

        #region Retry
        /// <summary>
        /// Retry takes the command to run again, and StopRetrying ends that state. Wait and
        /// StopWaiting below form the same kind of pair for a waiting text.
        /// </summary>
        void Retry(ICommand retryCommand);

        void StopRetrying();
        #endregion

        #region Wait
        void Wait(string text);

        void StopWaiting();
        #endregion

        #region Transfering
        /// <summary>
        /// Returns the selection view model itself, not a dialog result, so the caller reads the
        /// chosen computer from it.
        /// </summary>
        SelectComputerViewModel OpenSelectComputerBox();

        void ShowTransfer(ProgressionViewModel progressionViewModel);

        bool CheckActiveOrPendingTransfer();
        #endregion

        #region Navigation

        DashboardViewModelBase DashBoardViewModel { get; }

        TransfersBaseViewModel TransfersViewModel { get; set; }

        #endregion
        #region Misc
        /// <summary>
        /// Together with SelectedMenu, this holds the current position in the main window;
        /// SelectMenuItem and GotoView take both values.
        /// </summary>
        MenuItems SelectedMenuItem { get; set; }

        SaveSets SaveSetList { get; }

        void OpenReport(string reportGuid);

        MainWindowMenu SelectedMenu { get; set; }

        SaveSetElement FirstSaveSetElement { get; }
        #endregion
        #region Public Methods


        void SelectMenuItem(MenuItems menuItem, MainWindowMenu menu);

        /// <summary>
        /// The overload without a MainWindowMenu sets only the view and the menu item.
        /// </summary>
        void GotoView(ViewModelBase viewModel, MenuItems menuItem);

        void GotoView(ViewModelBase viewModel, MenuItems menuItem, MainWindowMenu menu);

        void GotoDashboard();

        void GotoDiagnosticView();

        /// <summary>
        /// showRestrictedAccessPopup controls whether the restricted-access popup may appear; the
        /// bool result reports the outcome.
        /// </summary>
        bool ShowApp(bool showRestrictedAccessPopup);

        void CheckForUpdateAutomatic();
        
        string SaveSetNameInTransfer { get; }

        void ShowSaveSetWizard(RangeObservableCollection<ISelectionItem> selections);

        void OpenWebInterface();

        void DisplayReinstallWizard();

        void GotoFirstView();

        void ShowSaveSet(SaveSetViewModelBase saveSet);

        /// <summary>
        /// The factory methods return base view model types. CreateVolumesViewModel and
        /// CreateAccountsViewModel take the selector as an explicit argument.
        /// </summary>
        VolumesViewModelBase CreateVolumesViewModel(IViewModelSelector modelSelector, RangeObservableCollection<ISelectionItem> selections, IRemotingSaveSet remotingSaveSet);

        AccountsViewModelBase CreateAccountsViewModel(IViewModelSelector modelSelector);

        SaveSetViewModelBase CreateSaveSetViewModel(long saveSetId, string saveSetName);

        ViewModelBase CreateSaveSetWizardViewModel(SaveSetType type, RangeObservableCollection<ISelectionItem> selections);

        void GotoDefaultView();

        void ShowStatusReport();

        void ExportConfigurationTemplate();

        void ImportConfigurationTemplate();

        void ResetForgottenPassword();

        #endregion

        /// <summary>
        /// Used together with SetRestrictedAccessTimer below.
        /// </summary>
        bool IsRestrictedAccess { get; set; }

        bool SynchronizeConfiguration();

        /// <summary>
        /// CheckLicence runs the licence check, and IsLicenceOk exposes the result as a read-only
        /// property.
        /// </summary>
        void CheckLicence();

        bool IsLicenceOk { get; }

        bool IsMustCloseSplashScreen { get; set; }

        void Help();

        /// <summary>
        /// IsProVersion and the two snapshot flags are read-only capability switches for the views.
        /// </summary>
        bool IsProVersion { get; }

        bool ShowBrowseSnapshot { get; }

        bool ShowDeleteSnapshot { get; }

        /// <summary>
        /// Restarts the countdown after which restricted access locks the application again.
        /// </summary>
        void SetRestrictedAccessTimer();
    }
}
