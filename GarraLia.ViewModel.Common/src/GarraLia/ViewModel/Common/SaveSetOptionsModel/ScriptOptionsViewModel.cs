using System.IO;
using System.Text;
using System.Windows.Input;
 
using GarraLia.Common.Utils.Win32;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ViewModel.Common.SaveSetOptionsModel
{
    /// <summary>
    /// Option page for the scripts run before and after a backup; it reads its state from the save
    /// set it was given, or from the client defaults when that save set is null.
    /// </summary>
    public class ScriptOptionsViewModel : ViewModelBase, IOptionPageViewModel
    {
        private readonly IViewModelSelector _modelSelector;
        private readonly IRemotingSaveSet _remotingSaveSet;
        private bool _runScriptBefore;
        private string _scriptBefore;
        private bool _runScriptAfter;
        private string _scriptAfter;
        private GarroTiaCommandDelegate<string> _runScriptCommand;
        private GarroTiaCommandDelegate<string> _importCommand;
        private GarroTiaCommandDelegate<string> _exportCommand;

        public ScriptOptionsViewModel( IViewModelSelector modelSelector, IRemotingSaveSet remotingSaveSet )
        {
            _modelSelector = modelSelector;
            _remotingSaveSet = remotingSaveSet;
            // Loading in the constructor means the page shows the stored values as soon as it is
            // created, with no separate Reload call needed.
            Reload();
        }

        #region Run/Import/Export user defined scripts

        /// <summary>
        /// Gets or sets the run script before.
        /// </summary>
        /// <value>
        /// The run script before.
        /// </value>
        public bool RunScriptBefore
        {
            get => _runScriptBefore;
            set
            {
                _runScriptBefore = value;
                OnPropertyChanged( "RunScriptBefore" );
            }
        }

        /// <summary>
        /// Gets or sets the script before.
        /// </summary>
        /// <value>
        /// The script before.
        /// </value>
        public string ScriptBefore
        {
            get => _scriptBefore;
            set
            {
                _scriptBefore = value;
                OnPropertyChanged( "ScriptBefore" );
            }
        }

        /// <summary>
        /// Gets or sets the run script after.
        /// </summary>
        /// <value>
        /// The run script after.
        /// </value>
        public bool RunScriptAfter
        {
            get => _runScriptAfter;
            set
            {
                _runScriptAfter = value;
                OnPropertyChanged( "RunScriptAfter" );
            }
        }

        /// <summary>
        /// Gets or sets the script after.
        /// </summary>
        /// <value>
        /// The script after.
        /// </value>
        public string ScriptAfter
        {
            get => _scriptAfter;
            set
            {
                _scriptAfter = value;
                OnPropertyChanged( "ScriptAfter" );
            }
        }

        /// <summary>
        /// Gets the run script command.
        /// </summary>
        /// <value>
        /// The run script command.
        /// </value>
        public ICommand RunScriptCommand
        {
            get
            {
                if (_runScriptCommand == null)
                {
                    // The command's name comes from the HistoryCommand value; the command
                    // parameter is the string "before" or "after", which picks the script slot.
                    _runScriptCommand = new GarroTiaCommandDelegate<string>( HistoryCommand.RunScript.ToString( ) );
                    _runScriptCommand.ExecuteTargets += RunScript;
                    // Only Run has a can-execute check, so Import and Export stay enabled even
                    // when the chosen script is empty.
                    _runScriptCommand.CanExecuteTargets += CanRunScript;
                }

                return _runScriptCommand;
            }
        }

        /// <summary>
        /// Gets the import command.
        /// </summary>
        /// <value>
        /// The import command.
        /// </value>
        public ICommand ImportCommand
        {
            get
            {
                if (_importCommand == null)
                {
                    _importCommand = new GarroTiaCommandDelegate<string>( HistoryCommand.ImportScript.ToString( ) );
                    _importCommand.ExecuteTargets += ImportScript;
                }

                return _importCommand;
            }
        }

        /// <summary>
        /// Gets the export command.
        /// </summary>
        /// <value>
        /// The export command.
        /// </value>
        public ICommand ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                {
                    _exportCommand = new GarroTiaCommandDelegate<string>( HistoryCommand.ExportScript.ToString( ) );
                    _exportCommand.ExecuteTargets += ExportScript;
                }

                return _exportCommand;
            }
        }

        /// <summary>
        /// Determines whether this instance [can run script] the specified before or after.
        /// </summary>
        /// <param name="beforeOrAfter">The before or after.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can run script] the specified before or after; otherwise, <c>false</c>.
        /// </returns>
        private bool CanRunScript ( string beforeOrAfter )
        {
            if (beforeOrAfter == null)
            {
                return false;
            }
            // Any parameter other than "before" is treated as "after", so a misspelled parameter
            // tests the after script rather than failing.
            return (beforeOrAfter.Equals( "before" ) ? !this.ScriptBefore.IsNullOrWhiteSpace( ) : !this.ScriptAfter.IsNullOrWhiteSpace( ));
        }

        /// <summary>
        /// Runs the script.
        /// </summary>
        /// <param name="beforeOrAfter">The before or after.</param>
        private void RunScript( string beforeOrAfter )
        {
            // The script text is taken at the moment of the click, so unsaved edits in the box are
            // what runs, not the stored preference.
            var viewModel = new RunScriptViewModel( beforeOrAfter.Equals("before") ? this.ScriptBefore : this.ScriptAfter );
            this.GetService<IDialogService>().Show( viewModel );
        }

        /// <summary>
        /// Imports the script.
        /// </summary>
        /// <param name="beforeOrAfter">The before or after.</param>
        private void ImportScript( string beforeOrAfter )
        {
            IFileDialogService dialogService = this.GetService<IFileDialogService>( );
            string path = null;
            // The nullable result is compared with true, so a closed or cancelled dialog (false or
            // null) leaves both scripts unchanged.
            if (dialogService.ShowOpen( ref path, GetBatFileFilter( ), 0, null ) == true)
            {
                // The whole file replaces the current script; nothing is appended, and a read
                // error is not caught here.
                string script = File.ReadAllText( path );
                if (beforeOrAfter == "before")
                {
                    ScriptBefore = script;
                }
                else
                {
                    ScriptAfter = script;
                }
            }

        }

        /// <summary>
        /// Exports the script.
        /// </summary>
        /// <param name="beforeOrAfter">The before or after.</param>
        private void ExportScript( string beforeOrAfter )
        {
            string script = beforeOrAfter == "before" ? this.ScriptBefore : this.ScriptAfter;

            // An empty script never opens the save dialog, so no empty .bat file can be written; a
            // whitespace-only script still gets through.
            if (script.IsNullOrEmpty( ))
            {
                return;
            }

            IFileDialogService dialogService = this.GetService<IFileDialogService>( );
            string path = null;
            if (dialogService.ShowSave( ref path, GetBatFileFilter( ), 0, null ) == true)
            {
                // WriteAllText overwrites any existing file at the chosen path.
                File.WriteAllText( path, script );
            }
        }

        /// <summary>
        /// Gets the bat file filter.
        /// </summary>
        /// <returns></returns>
        private static string GetBatFileFilter( )
        {
            // Uses the shell's description of the .bat type as the filter label, for example
            // "Windows Batch File (*.bat)|*.bat".
            string exeDesc = FileUtil.GetExtensionDescription( ".bat" );
            return string.Format( "{0} (*.bat)|*.bat", exeDesc );
        }

        #endregion

        #region Implement the IOptionPageViewModel

        /// <summary>
        /// Validates the view model state.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="isWarning">The is warning.</param>
        /// <returns></returns>
        public bool IsValid( out string errorMessage, out bool isWarning )
        {
            StringBuilder sb = new StringBuilder( );

            // A script is needed only when its run flag is set; an empty script with the flag
            // cleared is allowed.
            if (RunScriptBefore && ScriptBefore.IsNullOrWhiteSpace( ))
            {
                sb.AppendLine( Strings.script_before_empty );
            }
            if (RunScriptAfter && ScriptAfter.IsNullOrWhiteSpace( ))
            {
                sb.AppendLine( Strings.script_after_empty );
            }

            errorMessage = sb.ToString( );
            // Script problems are always errors, never warnings, so the dialog cannot be confirmed
            // past them.
            isWarning = false;

            // Valid exactly when no message line was added.
            return errorMessage.IsNullOrEmpty( );
        }

        /// <summary>
        /// Saves the specified remoting save set.
        /// </summary>
        /// <param name="remotingSaveSet">The remoting save set.</param>
        public void Save( IRemotingSaveSet remotingSaveSet )
        {
            // A null save set (the defaults case) makes Save do nothing here, so edits to the
            // defaults are not written back by this page.
            if (remotingSaveSet == null)
            {
                return;
            }

            var saveSetPreferences = remotingSaveSet.SaveSetPreferences;
            saveSetPreferences.RunScriptBefore = RunScriptBefore;
            saveSetPreferences.ScriptBefore = ScriptBefore;
            saveSetPreferences.RunScriptAfter = RunScriptAfter;
            saveSetPreferences.ScriptAfter = ScriptAfter;
            // The preferences object is assigned back to the property, so a setter that stores or
            // sends a copy still receives the new values.
            remotingSaveSet.SaveSetPreferences = saveSetPreferences;
        }

        /// <summary>
        /// Reloads the view state from the remoting save set preferences.
        /// </summary>
        public void Reload( )
        {
            // Must match the source chosen by the constructor's caller: the save set when given,
            // otherwise the client defaults.
            var saveSetPreferences = _remotingSaveSet == null ? _modelSelector.RemotingClientInstance.DefaultSaveSetPreferences : _remotingSaveSet.SaveSetPreferences;
            RunScriptBefore = saveSetPreferences.RunScriptBefore;
            ScriptBefore = saveSetPreferences.ScriptBefore;
            RunScriptAfter = saveSetPreferences.RunScriptAfter;
            ScriptAfter = saveSetPreferences.ScriptAfter;
        }

        public override object GetActionContext( )
        {
            // The property names of this anonymous object are the keys recorded in the user-action
            // log, so renaming them changes the logged data.
            return new
                   {
                       Save_Run_Script_Before = RunScriptBefore,
                       Script_before_Save = ScriptBefore,
                       Run_Script_After = RunScriptAfter,
                       Script_After_Save = ScriptAfter
                   };
        }

        #endregion
    }
}
