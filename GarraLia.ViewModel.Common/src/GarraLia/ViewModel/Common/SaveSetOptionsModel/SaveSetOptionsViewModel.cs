/*
 * Runs the save-set options dialog, which shows one option page per OptionsPages value and creates
 * each page's view model on first selection. Preferences come from the given save set or, without
 * one, from the client defaults, and Explorer's hidden-file settings in the registry are copied
 * into them first. OK validates every page created so far, warning or erroring through the dialog
 * service, and raises CloseRequested with true only when validation passes. Save, Reload and
 * GetActionContext also act only on the pages created so far.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ViewModel.Common.SaveSetOptionsModel
{
    public class SaveSetOptionsViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly IViewModelSelector _modelSelector;
        private IOptionPageViewModel _currentViewModel;
        /// <summary>
        /// Cache of page view models keyed by page, filled on demand by GetPageViewModel.
        /// </summary>
        private IDictionary<OptionsPages, IOptionPageViewModel> _optionsModels;
        private int _selectedItemIndex;
        private ISaveSetPreferences _saveSetPreferences;
        private IRemotingSaveSet _remotingSaveSet;
        private ObservableCollection<OptionsPages> _pages;
        private GarroTiaCommandDelegate _okCommand;

        public SaveSetOptionsViewModel( IViewModelSelector modelSelector, IRemotingSaveSet remotingSaveSet )
        {
            _modelSelector = modelSelector;
            _remotingSaveSet = remotingSaveSet;
            // Without a save set, the client's default preferences are used.
            _saveSetPreferences = remotingSaveSet == null ? modelSelector.RemotingClientInstance.DefaultSaveSetPreferences : remotingSaveSet.SaveSetPreferences;

            // The dictionary must exist before SelectedItemIndex is set, because its setter looks
            // up or creates the page view model in it.
            InitFromUserOptions( );
            _optionsModels = new Dictionary<OptionsPages, IOptionPageViewModel>( );
            SetPages( );
            SelectedItemIndex = ( int ) OptionsPages.DisconnectedMode;

            this.Buttons = new[]
                           {
                               new DialogButton
                               {
                                   // The OK button has no DialogResult of its own; the dialog
                                   // closes only through OKCommand once validation passes, while
                                   // Cancel closes with false.
                                   Text = Strings.messageBox_ok,
                                   DialogResult = null,
                                   IsDefault = true,
                                   Command = this.OKCommand
                               },
                               new DialogButton
                               {
                                   Text = Strings.messageBox_cancel,
                                   DialogResult = false,
                                   IsCancel = true
                               }
                           };

            // At this point only the DisconnectedMode page has been created, so it is the only
            // page reloaded.
            this.Reload( );
        }

        #region Implement the IOptionViewModel

        /// <summary>
        /// Gets or sets the current view model.
        /// </summary>
        /// <value>The current view model.</value>
        public IOptionPageViewModel CurrentViewModel
        {
            get { return _currentViewModel; }
            set
            {
                _currentViewModel = value;
                OnPropertyChanged( "CurrentViewModel" );
            }
        }

        public int SelectedItemIndex
        {
            get { return _selectedItemIndex; }
            set
            {
                _selectedItemIndex = value;
                // The index is cast straight to OptionsPages, and a page that GetPageViewModel
                // does not build leaves CurrentViewModel null.
                CurrentViewModel = GetPageViewModel( ( OptionsPages ) value );
                OnPropertyChanged( "SelectedItemIndex" );
            }
        }

        public ObservableCollection<OptionsPages> Pages
        {
            get { return _pages; }
            set { SetProperty( ref _pages, value, "Pages" ); }
        }

        #endregion

        #region Keep user defined settings

        public ICommand OKCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    // The command is created once on first read and reused afterwards.
                    _okCommand = new GarroTiaCommandDelegate( HistoryCommand.UpdatePreferences.ToString( ) );
                    _okCommand.ExecuteTargets += ValidateAndClose;
                }
                return _okCommand;
            }
        }

        #endregion

        private void ValidateAndClose( )
        {
            if (IsValid( ))
            {
                // Saving is not done here; this only requests a close with a true result.
                OnCloseRequested( true );
            }
        }

        /// <summary>
        /// Validates all loaded option pages.
        /// </summary>
        /// <returns><c>true</c> if no page reports an error and no warning was cancelled; otherwise, <c>false</c>.</returns>
        public bool IsValid( )
        {
            bool valid = true;
            StringBuilder sb = new StringBuilder( );
            sb.AppendLine( Strings.validation_error );

            // Only cached pages are checked, so pages the user never opened are not validated.
            foreach (IOptionPageViewModel page in this._optionsModels.Values)
            {
                string message;
                bool isWarning;
                if (!page.IsValid( out message, out isWarning ))
                {
                    if (isWarning)
                    {
                        // For a warning, OK goes on to the next page and does not make the result
                        // invalid.
                        MessageBoxResult result = this.GetService<IDialogService>( ).ShowMessage( message, Strings.warning, MessageBoxButton.OKCancel, MessageType.Warning );
                        if (result == MessageBoxResult.Cancel)
                        {
                            // Cancel stops at once, so later pages are not checked and no error
                            // dialog is shown.
                            return false;
                        }
                    }
                    else
                    {
                        // Errors are collected under one header so that all failing pages are
                        // reported in a single dialog; for example, one error and one accepted
                        // warning give a dialog with the header and the error text, and the method
                        // returns false.
                        valid = false;
                        if (!string.IsNullOrEmpty( message ))
                        {
                            sb.AppendLine( message.Trim( ) );
                        }
                    }
                }
            }

            if (!valid)
            {
                this.GetService<IDialogService>( ).ShowMessage( sb.ToString( ), Strings.error, MessageBoxButton.OK, MessageType.Error );
            }

            return valid;
        }

        /// <summary>
        /// Gets the page view model.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns></returns>
        private IOptionPageViewModel GetPageViewModel( OptionsPages page )
        {
            IOptionPageViewModel viewModel;
            // Page view models are built once per page and then served from the cache, so edits
            // made on a page survive switching away from it and back.
            if (!this._optionsModels.TryGetValue( page, out viewModel ))
            {
                switch (page)
                {
                    case OptionsPages.DisconnectedMode:
                        viewModel = new DisconnectedModeOptionsViewModel( _modelSelector, _remotingSaveSet );
                        break;

                    case OptionsPages.Script:
                        viewModel = new ScriptOptionsViewModel( _modelSelector, _remotingSaveSet );
                        break;

                    default:
                        // Pages with no view model here are not cached, and the caller receives
                        // null.
                        return null;
                }
                this._optionsModels[page] = viewModel;
            }
            return viewModel;
        }

        /// <summary>
        /// Sets the pages.
        /// </summary>
        private void SetPages( )
        {
            this.Pages = new ObservableCollection<OptionsPages>( );

            // Every enum value becomes a page, in the enum's declared order.
            foreach (OptionsPages page in Enum.GetValues( typeof( OptionsPages ) ))
            {
                this.Pages.Add( page );
            }
        }

        /// <summary>
        /// Saves the specified remoting save set.
        /// </summary>
        /// <param name="remotingSaveset">The remoting save set.</param>
        /// <param name="logUserAction">if set to <c>true</c> [log user action].</param>
        public void Save( IRemotingSaveSet remotingSaveset, bool logUserAction )
        {
            foreach (var page in _optionsModels.Values)
            {
                // Pages are still called when the save set is null, and each page handles that
                // case itself.
                page.Save( remotingSaveset );
            }

            // Preferences are persisted only when a save set is given.
            if (remotingSaveset != null)
            {
                remotingSaveset.SavePreferences( );
            }

            if (logUserAction)
            {
                // Logging records a user action and also an application event carrying the save
                // set's name and ID, or an empty name and a null ID when there is no save set.
                UserActionSerializer.AddUserAction( _modelSelector.RemotingClientInstance, UserActionType.Update_Preferences, this.GetActionContext( ) );
                _modelSelector.RemotingClientInstance.AddEvent(
                    new ApplicationEvent
                    {
                        ReportId = string.Empty,
                        EventType = ApplicationEventType.Update_Preferences,
                        SaveSetName = remotingSaveset != null ? remotingSaveset.SaveSetName : string.Empty,
                        SaveSetId = remotingSaveset != null ? ( long? ) remotingSaveset.SaveSetID : null,
                        Severity = ApplicationEventSeverity.Information,
                        Message = string.Empty,
                        Timestamp = DateTime.Now,
                    } );
            }
        }

        /// <summary>
        /// Reloads this instance.
        /// </summary>
        public void Reload( )
        {
            foreach (var page in _optionsModels.Values)
            {
                page.Reload( );
            }
        }

        /// <summary>
        /// Gets the action of the context.
        /// </summary>
        /// <returns></returns>
        public override object GetActionContext( )
        {
            // The action context combines the save set name with the action context of each cached
            // page, obtained by casting the page to ViewModelBase.
            return
                new
                {
                    Name = _remotingSaveSet == null ? null : _remotingSaveSet.SaveSetName,
                    Sets =
                        _optionsModels.Values.Select( o => new { viewModel = o, model = ( o as ViewModelBase ) } )
                            .Select( a => a.model.GetActionContext( ) ).ToArray( )
                };
        }

        /// <summary>
        /// Initializes from user options.
        /// </summary>
        private void InitFromUserOptions( )
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey( @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced" ))
            {
                // If the Explorer key is missing, the preferences keep their current values.
                if (key != null)
                {
                    // A missing value converts to 0, so only a stored value of 1 turns the option
                    // on; for example, Hidden = 2 gives false.
                    _saveSetPreferences.SaveHiddenFiles = Convert.ToInt32( key.GetValue( "Hidden" ) ) == 1;
                    _saveSetPreferences.SaveSystemFiles = Convert.ToInt32( key.GetValue( "ShowSuperHidden" ) ) == 1;
                }
            }
        }

        #region Implement IDialogViewModel

        public string DialogTitle { get; set; }

        public IEnumerable<object> Buttons { get; private set; }

        public void OnShow( ) { }

        public void OnClose( bool? result ) { }

        public void OnClosing( System.ComponentModel.CancelEventArgs e, bool? result ) { }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected void OnCloseRequested( bool? dialogResult )
        {
            // The handler is copied to a local first so that it cannot become null between the
            // check and the call.
            var handler = CloseRequested;
            if (handler != null)
            {
                handler( this, new CloseRequestedEventArgs( dialogResult ) );
            }
        }

        #endregion
    }
}
