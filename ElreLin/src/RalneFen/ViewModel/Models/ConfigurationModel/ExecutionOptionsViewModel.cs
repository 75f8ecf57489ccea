using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.History;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.DataSerialization;
using GarroTia.Utils.Extensions.Core;
using GarroTia.ViewModel.Common;
using GarroTia.ViewModel.Common.Exceptions;
using System;
using GarroTia.ViewModel.Common.ConfigurationModel;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.RemotingSharedLib.Management.Status;
using System.Windows.Input;
using System.Windows;
using GarroTia.Common.Service;

namespace RalneFen.ViewModel.Models.ConfigurationModel
{
    /// <summary>
    /// The class that model the backup execution options.
    /// </summary>
    public class ExecutionOptionsViewModel : ConfigurationViewModelBase
    {
        /// <summary>
        /// Setting if the model has changed on values but not saved on configuration
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Stores the option for shut down the server after execute the backup 
        /// </summary>
        private bool _shutdownComputerPostTasks;
        /// <summary>
        /// Stores the setting to only shutdown the computer in some time lapse
        /// </summary>
        private bool _isStandByTime;
        /// <summary>
        /// store the value for when the standby time started
        /// </summary>
        private TimeSpan _standByStartTime;
        /// <summary>
        /// Stores the value for the time the standby turn off.
        /// </summary>
        private TimeSpan _standByFinishTime;
        /// <summary>
        /// Start time of the execute timer.
        /// </summary>
        private TimeSpan _startTime;
        /// <summary>
        /// Stores the setting for if the backup execute while is on bettery
        /// </summary>
        private bool _canStartBackupWhileOnBattery;
        /// <summary>
        /// Stores the setting if the client application that execute backup must be maximized when execute the backup
        /// </summary>
        private bool _executeBackupInForeground;
        /// <summary>
        /// Stores the settings to if the client application must start minimized
        /// </summary>
        private bool _startMinimized;
        /// <summary>
        /// Store the flag for if the splash screen is to be shown on app loading.
        /// </summary>
        private bool _showSplashScreen;
        /// <summary>
        /// Command for browsing file temporal location.
        /// </summary>
        private GarroTiaCommandDelegate _browseTempPathCommand;
        /// <summary>
        /// Comand for different check boxes.
        /// </summary>
        private GarroTiaCommandDelegate _showMinimizedCommand,
                                        _showSplashCommand,
                                        _executeBackupInForegroundCommand,
                                        _executeBackupWhileOnBatteryCommand,
                                        _shutdownComputerCommand,
                                        _standByCommand;
        /// <summary>
        /// Stores the temporal path location.
        /// </summary>
        private string _tempPath = "";

        /// <summary>
        /// Default class construct that call the base constructor to initialize the model
        /// </summary>
        /// <param name="modelSelector"></param>
        public ExecutionOptionsViewModel(IViewModelSelector modelSelector)
            : base(modelSelector)
        {
            // The setters raised during loading mark the model dirty, so SetOriginalValues ends by
            // clearing Dirty again.
            SetOriginalValues();
        }

        /// <summary>
        /// Returns the pro version flag
        /// </summary>
        public bool IsProVersion
        {
            get { return SoftwareInfo.IsProVersion; }
        }

        /// <summary>
        /// Returns or set if the model has changed, not saved on configuration
        /// </summary>
        public bool Dirty
        {
            get
            {
                return _dirty;
            }
            set
            {
                _dirty = value;
                OnPropertyChanged("Dirty");
            }
        }
        /// <summary>
        /// Gets or sets the option for shut down the server after execute the backup
        /// </summary>
        public bool ShutdownComputerPostTasks
        {
            get
            {
                return _shutdownComputerPostTasks;
            }
            set
            {
                if (value != _shutdownComputerPostTasks)
                {
                    _shutdownComputerPostTasks = value;
                    OnPropertyChanged("ShutdownComputerPostTasks");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the setting to only shutdown the computer in some time lapse
        /// </summary>
        public bool IsStandByTime
        {
            get
            {
                return _isStandByTime;
            }
            set
            {
                _isStandByTime = value;
                OnPropertyChanged("IsStandByTime");
                Dirty = true;
            }
        }
        /// <summary>
        /// Gets or sets the value for when the standby time starts
        /// </summary>
        public TimeSpan StandByStartTime
        {
            get
            {
                return _standByStartTime;
            }
            set
            {
                _standByStartTime = value;
                OnPropertyChanged("StandByStartTime");
                Dirty = true;
            }
        }
        /// <summary>
        /// Gets or sets the value for the time the standby turn off.
        /// </summary>
        public TimeSpan StandByFinishTime
        {
            get
            {
                return _standByFinishTime;
            }
            set
            {
                _standByFinishTime = value;
                OnPropertyChanged("StandByFinishTime");
                Dirty = true;
            }
        }
        /// <summary>
        /// Gets or sets the start time of the execute timer.
        /// </summary>
        public TimeSpan StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                if (value != _startTime)
                {
                    _startTime = value;
                    OnPropertyChanged("StartTime");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the setting for if the backup execute while is on bettery
        /// </summary>
        public bool DontStartBackupWhileOnBattery
        {
            get
            {
                return _canStartBackupWhileOnBattery;
            }
            set
            {
                _canStartBackupWhileOnBattery = value;
                OnPropertyChanged("DontStartBackupWhileOnBattery");
                Dirty = true;
            }
        }
        /// <summary>
        /// Gets or sets the setting if the client application that execute backup must be maximized when execute the backup
        /// </summary>
        public bool ExecuteBackupInForeground
        {
            get
            {
                return _executeBackupInForeground;
            }
            set
            {
                if (_executeBackupInForeground != value)
                {
                    _executeBackupInForeground = value;
                    OnPropertyChanged("ExecuteBackupInForeground");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the settings to if the client application must start minimized
        /// </summary>
        public bool StartMinimized
        {
            get
            {
                return _startMinimized;
            }
            set
            {
                if (value != _startMinimized)
                {
                    _startMinimized = value;
                    OnPropertyChanged("StartMinimized");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the flag for if the splash screen is to be shown on app loading.
        /// </summary>
        public bool ShowSplashScreen
        {
            get
            {
                return _showSplashScreen;
            }
            set
            {
                if (value != _showSplashScreen)
                {
                    _showSplashScreen = value;
                    OnPropertyChanged("ShowSplashScreen");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets the temporal path location.
        /// </summary>
        public string TempPath
        {
            get
            {
                return _tempPath;
            }
            set
            {
                _tempPath = value;
                Dirty = true;
                OnPropertyChanged("TempPath");
            }
        }
        /// <summary>
        /// Initialize each value with the configuration saved data.
        /// </summary>
        protected override void SetOriginalValues()
        {
            // Every value is read back from the shared preferences object, so a reload always
            // discards unsaved edits on this screen.
            IApplicationPreferences preferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;

            IsStandByTime = preferences.Server.IsStandByTime;
            StandByStartTime = preferences.Server.StandByStartTime;
            StandByFinishTime = preferences.Server.StandByFinishTime;
            // The stored setting is the positive "can start on battery" flag, while this screen
            // shows its negation, so it is inverted here and inverted back in ApplyChanges.
            DontStartBackupWhileOnBattery = !preferences.Server.CanStartBackupWhileOnBattery;
            ShutdownComputerPostTasks = preferences.Server.ShutdownComputerPostTasks;
            StartTime = preferences.Server.StartTime;
            ShowSplashScreen = preferences.Local.ShowSplashScreen;
            StartMinimized = preferences.Server.MinimizeOnLaunch;
            ExecuteBackupInForeground = preferences.Server.ExecuteBackupInForeground;
            TempPath = preferences.Server.TempFolder;
            // Must come after all the assignments above, because each setter sets Dirty to true.
            Dirty = false;
        }
        /// <summary>
        /// Apply the changes done by the user to the configuration.
        /// </summary>
        public override void ApplyChanges()
        {
            // If the configuration cannot be synchronized, the user's edits are dropped and the
            // saved values are reloaded instead of being written.
            if(!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();
                return;
            }
            IApplicationPreferences preferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;

            preferences.Server.IsStandByTime = IsStandByTime;
            preferences.Server.StandByStartTime = StandByStartTime;
            preferences.Server.StandByFinishTime = StandByFinishTime;
            // Inverted back to the stored positive meaning; for example, ticking "don't start on
            // battery" stores false.
            preferences.Server.CanStartBackupWhileOnBattery = !DontStartBackupWhileOnBattery;
            preferences.Server.ShutdownComputerPostTasks = ShutdownComputerPostTasks;
            preferences.Server.StartTime = StartTime;
            preferences.Local.ShowSplashScreen = ShowSplashScreen;
            preferences.Server.MinimizeOnLaunch = StartMinimized;
            preferences.Server.ExecuteBackupInForeground = ExecuteBackupInForeground;
            preferences.Server.TempFolder = TempPath;
            // Preferences are saved first, then the user action is recorded, then the
            // configuration is saved, and only after that is the model marked clean.
            _modelSelector.RemotingClientInstance.SavePreferences();
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ChangedExecutionOptions, GetActionContext());
            _modelSelector.RemotingClientInstance.SaveConfiguration();
            Dirty = false;
        }

        /// <summary>
        /// Browse for windows system destination location.
        /// </summary>
        async void BrowseTempPath()
        {
            bool isValid = false;
            var folder = string.Empty;
            // Repeats the folder dialog until the user picks a folder that is not the root of a
            // drive, or cancels.
            while (!isValid)
            {

                folder = await _modelSelector.OpenSelectFolderBoxAsync(TempPath, Strings.select_temppath);
                // An empty result from the dialog is treated as a cancel and leaves TempPath
                // unchanged.
                if (string.IsNullOrEmpty(folder))
                    break;
                // A drive root such as a bare drive letter, or a share root, is rejected as a
                // temporary location; any subfolder is accepted.
                isValid = !System.IO.Path.GetPathRoot(folder).IsIdenticalPath(folder);
                if (!isValid)
                {
                    GetService<IDialogService>().ShowMessage(Strings.invalid_folder_location, Strings.invalid_folder_location_title, MessageBoxButton.OK, MessageType.Error);
                }
            }
            // TempPath is only assigned when the folder actually changed, so re-picking the same
            // folder does not mark the model dirty.
            if (!string.IsNullOrEmpty(folder) && folder != TempPath)
            {
                TempPath = folder;
            }
        }
        /// <summary>
        /// Gets the commmand that brows for temporal location on the disk.
        /// </summary>
        public ICommand BrowseTempPathCommand
        {
            get
            {
                if (_browseTempPathCommand == null)
                {
                    _browseTempPathCommand = new GarroTiaCommandDelegate(HistoryCommand.BrowseTempPath.ToString());
                    _browseTempPathCommand.ExecuteTargets += BrowseTempPath;
                }
                return _browseTempPathCommand;
            }
        }

        /// <summary>
        /// Gets the command that show the windowd minimized.
        /// </summary>
        public ICommand ShowMinimizedCommand
        {
            get
            {
                if(_showMinimizedCommand == null)
                {
                    _showMinimizedCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowMinimized.ToString());
                    // The handler does nothing on purpose; the command exists so the check box
                    // action carries its history name.
                    _showMinimizedCommand.ExecuteTargets += () => { };

                }
                return _showMinimizedCommand;
            }
        }
        /// <summary>
        /// Gets the command that shows the splash screen on the application startup.
        /// </summary>
        public ICommand ShowSplashCommand
        {
            get
            {
                if (_showSplashCommand == null)
                {
                    _showSplashCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowSplashScreen.ToString());
                    _showSplashCommand.ExecuteTargets += () => { };

                }
                return _showSplashCommand;
            }
        }

        /// <summary>
        /// Gets the command that Execute the backup in the application foreground.
        /// </summary>
        public ICommand ExecuteBackupInForegroundCommand
        {
            get
            {
                if (_executeBackupInForegroundCommand == null)
                {
                    _executeBackupInForegroundCommand = new GarroTiaCommandDelegate(HistoryCommand.ExecuteInForeground.ToString());
                    _executeBackupInForegroundCommand.ExecuteTargets += () => { };

                }
                return _executeBackupInForegroundCommand;
            }
        }

        /// <summary>
        /// Command for execute the backup while the computer is on bettery.
        /// </summary>
        public ICommand ExecuteBackupWhileOnBatteryCommand
        {
            get
            {
                if (_executeBackupWhileOnBatteryCommand == null)
                {
                    _executeBackupWhileOnBatteryCommand = new GarroTiaCommandDelegate(HistoryCommand.CanStarWhileOnBattery.ToString());
                    _executeBackupWhileOnBatteryCommand.ExecuteTargets += () => { };

                }
                return _executeBackupWhileOnBatteryCommand;
            }
        }

        /// <summary>
        /// Command that shutdown the computer after execute the backup.
        /// </summary>
        public ICommand ShutdownComputerCommand
        {
            get
            {
                if(_shutdownComputerCommand == null)
                {
                    _shutdownComputerCommand = new GarroTiaCommandDelegate(HistoryCommand.ShutdownComputer.ToString());
                    _shutdownComputerCommand.ExecuteTargets += () => { };
                }
                return _shutdownComputerCommand;
            }
        }

        /// <summary>
        /// Command that stand by the computer in some time lapse.
        /// </summary>
        public ICommand StandByCommand
        {
            get
            {
                if (_standByCommand == null)
                {
                    _standByCommand = new GarroTiaCommandDelegate(HistoryCommand.SetStandBy.ToString());
                    _standByCommand.ExecuteTargets += () => { };
                }
                return _standByCommand;
            }
        }

        /// <summary>
        /// Gets if the model has some changes.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return Dirty;
            }
        }

        /// <summary>
        /// Cancel the changes and set the original values again.
        /// </summary>
        public override void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }
        /// <summary>
        /// Gat the action context for this view model.
        /// </summary>
        /// <returns>Returns a list of parameters used on the history client server configuration operations.</returns>
        public override object GetActionContext()
        {
            // The shutdown entry records StartTime, not a flag, and is null when shutdown is off.
            // The standby times are null when standby is off.
            return new
            {
                startminimized = StartMinimized,
                showsplash = ShowSplashScreen,
                executeinforeground = ExecuteBackupInForeground,
                shutdown = ShutdownComputerPostTasks ? StartTime.ToString() : null,
                standbystart = IsStandByTime ? StandByStartTime.ToString() : null,
                standbyfinish = IsStandByTime ? StandByFinishTime.ToString() : null,
                canstartonbattery = DontStartBackupWhileOnBattery,
            };
        }
    }



}
