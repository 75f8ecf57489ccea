/*
 * Edits execution options: stand-by window, shutdown after tasks, battery behaviour, foreground
 * execution, splash and launch visibility, and the temporary folder. SetOriginalValues reads
 * ServerApplicationPref, plus ShowSplashScreen from LocalApplicationPref, into the properties,
 * whose setters mark Dirty. ApplyChanges sends all values through SetPreferencesExecutionOptions,
 * logs a LaunchOptions user action and calls SaveConfiguration, while CancelChanges reloads. The
 * command properties are created lazily, and only BrowseTempPathCommand runs code: a folder picker
 * that rejects drive roots.
 */
using System;
using System.IO;
using System.Windows.Input;
using CommonServiceLocator;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.Utils.Extensions.Core;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.ConfigurationModel;

namespace ElreLin.ViewModel.Models.ConfigurationModel
{
	public class ExecutionOptionsViewModel : ConfigurationViewModelBase
	{
		#region Properties

		#region Dirty flag

		/// <summary>
		/// Plain flag with no equality check; IsDirty returns it to the base class.
		/// </summary>
		bool _dirty;

		public bool Dirty
		{
			get
			{
				return _dirty;
			}
			set
			{
				this._dirty = value;
				OnPropertyChanged("Dirty");
			}
		}

		#endregion

		#region ShutdownComputerPostTasks
		bool _shutdownComputerPostTasks;

		/// <summary>
		/// Setters with an equality check, like this one, mark Dirty only on a real change. The
		/// others in this class mark Dirty on every assignment, even of the same value.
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
		#endregion

		#region IsStandByTime
		bool _isStandByTime;

		public bool IsStandByTime
		{
			get
			{
				return _isStandByTime;
			}
			set
			{
				this._isStandByTime = value;
				OnPropertyChanged("IsStandByTime");
				Dirty = true;
			}
		}
		#endregion

		#region StandByStartTime
		TimeSpan _standByStartTime;

		public TimeSpan StandByStartTime
		{
			get
			{
				return _standByStartTime;
			}
			set
			{
				this._standByStartTime = value;
				OnPropertyChanged("StandByStartTime");
				Dirty = true;
			}
		}
		#endregion

		#region StandByFinishTime
		TimeSpan _standByFinishTime;

		public TimeSpan StandByFinishTime
		{
			get
			{
				return _standByFinishTime;
			}
			set
			{
				this._standByFinishTime = value;
				OnPropertyChanged("StandByFinishTime");
				Dirty = true;
			}
		}
		#endregion

		#region StartTime
		TimeSpan _startTime;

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

		#endregion

		#region DontStartBackupWhileOnBattery
		bool _canStartBackupWhileOnBattery;

		/// <summary>
		/// Backed by _canStartBackupWhileOnBattery, which holds this property's value as shown; the
		/// stored preference is CanStartBackupWhileOnBattery.
		/// </summary>
		public bool DontStartBackupWhileOnBattery
		{
			get
			{
				return _canStartBackupWhileOnBattery;
			}
			set
			{
				this._canStartBackupWhileOnBattery = value;
				OnPropertyChanged("DontStartBackupWhileOnBattery");
				Dirty = true;
			}
		}

		#endregion
		
		#region ExecuteBackupInForeground
		bool _executeBackupInForeground;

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
		#endregion

		#region ShowOnLaunch
		bool _showOnLaunch;

		public bool ShowOnLaunch
		{
			get
			{
				return _showOnLaunch;
			}
			set
			{
				if (value != _showOnLaunch)
				{
					_showOnLaunch = value;
					OnPropertyChanged("ShowOnLaunch");
					Dirty = true;
				}
			}
		}
		#endregion

		#region ShowSplashScreen
		bool _showSplashScreen;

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
		#endregion

		#region TempPath

		/// <summary>
		/// Starts as an empty string until SetOriginalValues assigns TempFolder.
		/// </summary>
		string _tempPath = "";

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

		#endregion
		
		#endregion

		#region ctor

		/// <summary>
		/// Loads the stored values at once so the screen opens with Dirty false.
		/// </summary>
		public ExecutionOptionsViewModel(IViewModelSelector modelSelector) : base(modelSelector)
		{
			SetOriginalValues();
		}

		#endregion

		#region Implementation of ConfigurationViewModelBase

		protected override void SetOriginalValues()
		{
            var prefs = _modelSelector.RemotingClientInstance.ServerApplicationPref;
            var localPrefs = _modelSelector.RemotingClientInstance.LocalApplicationPref;
			IsStandByTime = prefs.IsStandByTime;
			StandByStartTime = prefs.StandByStartTime;
			StandByFinishTime = prefs.StandByFinishTime;
			// The preference is stored as CanStartBackupWhileOnBattery, so the negation gives the
			// "don't start" form that the property shows.
			DontStartBackupWhileOnBattery = ! prefs.CanStartBackupWhileOnBattery;
			ShutdownComputerPostTasks = prefs.ShutdownComputerPostTasks;
			StartTime = prefs.StartTime;
			ShowSplashScreen = localPrefs.ShowSplashScreen;
			// MinimizeOnLaunch is the opposite of showing the window on launch.
			ShowOnLaunch = ! prefs.MinimizeOnLaunch;
			ExecuteBackupInForeground = prefs.ExecuteBackupInForeground;
			TempPath = prefs.TempFolder;
			// Cleared last because each setter above marks Dirty.
			Dirty = false;
		}

		/// <summary>
		/// If SynchronizeConfiguration returns false, the edits are discarded by reloading.
		/// Otherwise the values are sent, logged and persisted with SaveConfiguration, and only
		/// then is Dirty cleared.
		/// </summary>
		public override void ApplyChanges()
		{
			bool hasToSynchronize = _modelSelector.SynchronizeConfiguration();
			if (!hasToSynchronize)
			{
				CancelChanges();
				return;
			}
			// The argument order must match the remoting method's parameters. The two bool inverts
			// here mirror the ones in SetOriginalValues. The report flags belong to the alerts screen
			// and are sent back unchanged.
			_modelSelector.RemotingClientInstance.SetPreferencesExecutionOptions
				(IsStandByTime,
				StandByStartTime,
				StandByFinishTime,
				!DontStartBackupWhileOnBattery,
				ShutdownComputerPostTasks,
				StartTime,
				ShowSplashScreen,
				!ShowOnLaunch,
				ExecuteBackupInForeground,
				TempPath,
				_modelSelector.RemotingClientInstance.ServerApplicationPref.SendReportAfterEachBackup,
				_modelSelector.RemotingClientInstance.ServerApplicationPref.SendReportOnlyWhenErrorOnBackup);

			// Logged before SaveConfiguration, using the GetActionContext snapshot.
			UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.LaunchOptions, GetActionContext());

			_modelSelector.RemotingClientInstance.SaveConfiguration();

			Dirty = false;
		}

		/// <summary>
		/// Reopens the folder dialog until the user cancels or picks a folder that is not its own
		/// drive root. The root comes from DriveInfo, or from Path.GetPathRoot when DriveInfo
		/// throws ArgumentException, as it does for network share paths. Example: "D:\" equals its
		/// root, so an error is shown and the dialog reopens; "D:\Temp" ends the loop.
		/// </summary>
		private async void BrowseTempPath()
		{
			bool tryAgain = false;
			string newTempPath = string.Empty;

			while (!tryAgain)
			{
				newTempPath = await _modelSelector.OpenSelectFolderBoxAsync(this.TempPath, base.Strings.select_temppath, false);
				if (string.IsNullOrEmpty(newTempPath))
				{
					break;
				}

				string rootPath;
				try
				{
					DriveInfo drive = new DriveInfo(newTempPath);
					rootPath = drive.RootDirectory.FullName;
				}
				catch (ArgumentException)
				{
					rootPath = Path.GetPathRoot(newTempPath);
				}
				// tryAgain is true when the choice differs from its root, which is what ends the
				// loop.
				tryAgain = !rootPath.PathEquals(newTempPath);
				if (!tryAgain)
				{
					base.GetService<IDialogService>().ShowMessage(base.Strings.invalid_folder_location, base.Strings.invalid_folder_location_title, System.Windows.MessageBoxButton.OK, MessageType.Error);
				}
			}

			// Cancelling leaves TempPath unchanged. Assigning only a different path avoids marking
			// Dirty, since the TempPath setter has no equality check.
			if (!string.IsNullOrEmpty(newTempPath) && newTempPath != TempPath)
			{
				this.TempPath = newTempPath;
			}
		}

        /// <summary>
        /// Times are included only for options that are on, otherwise null; TimeSpan.ToString gives
        /// text such as "22:30:00".
        /// </summary>
        public override object GetActionContext()
        {
            return new
            {
				ShowOnLaunch,
				ShowSplashScreen,
				ExecuteBackupInForeground,
				ShutdownNotDoneTaskAutomatically = ShutdownComputerPostTasks ? StartTime.ToString() : null,
				BackupStandByIntervalStart = IsStandByTime ? StandByStartTime.ToString() : null,
				BackupStandByIntervalStop = IsStandByTime ? StandByFinishTime.ToString() : null,
				DontStartBackupWhileOnBattery

            };
        }

		#endregion

		#region Commands

		GarroTiaCommandDelegate _browseTempPathCommand;
		GarroTiaCommandDelegate _showMinimizedCommand;
		GarroTiaCommandDelegate _showSplashCommand;
		GarroTiaCommandDelegate _executeBackupInForegroundCommand;
		GarroTiaCommandDelegate _executeBackupWhileOnBatteryCommand;
		GarroTiaCommandDelegate _shutdownComputerCommand;
		GarroTiaCommandDelegate _standByCommand;


		/// <summary>
		/// Each command is built on first access and cached in its field. Only this one gets a real
		/// handler; the others attach an empty lambda and carry just their HistoryCommand name.
		/// </summary>
		public ICommand BrowseTempPathCommand
		{
			get
			{
				if (_browseTempPathCommand == null)
				{
					_browseTempPathCommand = new GarroTiaCommandDelegate(HistoryCommand.UC_ChangeTempFolderPath.ToString());
					_browseTempPathCommand.ExecuteTargets += BrowseTempPath;
				}
				return _browseTempPathCommand;
			}
		}

        public ICommand ShowMinimizedCommand
		{
			get
			{
                if (_showMinimizedCommand == null)
                {
                    _showMinimizedCommand = new GarroTiaCommandDelegate(HistoryCommand.UC_MinimizedOnLaunch.ToString());
                    _showMinimizedCommand.ExecuteTargets += () => { };
                }
                return _showMinimizedCommand;
			}
		}

        public ICommand ShowSplashCommand
		{
			get
			{
                if (_showSplashCommand == null)
                {
                    _showSplashCommand = new GarroTiaCommandDelegate(HistoryCommand.UC_ShowSplash.ToString());
                    _showSplashCommand.ExecuteTargets += () => { };
                }
                return _showSplashCommand;
			}
		}

        public ICommand ExecuteBackupInForegroundCommand
		{
			get
			{
                if (_executeBackupInForegroundCommand == null)
                {
                    _executeBackupInForegroundCommand = new GarroTiaCommandDelegate(HistoryCommand.UC_ExecuteBackupInForeground.ToString());
                    _executeBackupInForegroundCommand.ExecuteTargets += () => { };
                }
                return _executeBackupInForegroundCommand;
			}
		}

        public ICommand ExecuteBackupWhileOnBatteryCommand
		{
			get
			{
                if (_executeBackupWhileOnBatteryCommand == null)
                {
                    _executeBackupWhileOnBatteryCommand = new GarroTiaCommandDelegate(HistoryCommand.UC_ExecuteBackupWhileOnBattery.ToString());
                    _executeBackupWhileOnBatteryCommand.ExecuteTargets += () => { };
                }
                return _executeBackupWhileOnBatteryCommand;
			}
		}

        public ICommand ShutdownComputerCommand
		{
			get
			{
                if (_shutdownComputerCommand == null)
                {
                    _shutdownComputerCommand = new GarroTiaCommandDelegate(HistoryCommand.UC_ShutdownComputer.ToString());
                    _shutdownComputerCommand.ExecuteTargets += () => { };
                }
                return _shutdownComputerCommand;
			}
		}

        public ICommand StandByCommand
		{
			get
			{
                if (_standByCommand == null)
                {
                    _standByCommand = new GarroTiaCommandDelegate(HistoryCommand.UC_UseStandBy.ToString());
                    _standByCommand.ExecuteTargets += () => { };
                }
                return _standByCommand;
			}
		}

		#endregion

		public override bool IsDirty
		{
			get
			{
				return Dirty;
			}
		}

		/// <summary>
		/// Reloads from the stored preferences, discarding edits and leaving Dirty false.
		/// </summary>
		public override void CancelChanges()
		{
			SetOriginalValues();
			Dirty = false;
		}
	}
}
