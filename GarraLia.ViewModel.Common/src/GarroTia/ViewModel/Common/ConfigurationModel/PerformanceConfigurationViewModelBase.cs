/*
 * Edits the server's bandwidth preferences: whether a transfer speed limit applies, its value, and
 * whether it applies only inside a daily time window. SetOriginalValues copies the values from
 * ApplicationPreferences.Server into the properties. ApplyChanges writes them back, saves the
 * preferences, logs a user action and saves the configuration. Each editable setter raises a
 * change and sets Dirty only when the value actually differs, so after loading, the constructor
 * and CancelChanges reset Dirty. The window bounds are stored as time-of-day offsets and shown as
 * DateTime values on today's date.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.ViewModel.Common.ConfigurationModelServerAndClients;
using GarroTia.ViewModel.Common.FormatProvider;
using GarroTia.ViewModel.Common.ReportsAndTask;
using GarroTia.RemotingSharedLib.Settings;
using GarroTia.ViewModel.Common.ConfigurationModelServerAndClients.UnionServerAndClient;
using GarroTia.ViewModel.Common.MainWindow;
using GarroTia.ViewModel.Common.UIFacade;
using GarroTia.ViewModel.Common.UIFacade.Rendering;
using System.Windows.Media;
using System;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
    public class PerformanceConfigurationViewModelBase : ConfigurationViewModelBase
    {
        /// <summary>
        /// Upper end of the speed scale; SetOriginalValues fixes it at 1024 and Ticks is derived
        /// from it.
        /// </summary>
        private double _maxSpeed;
        private double _transferSpeed;
        private DoubleCollection _ticks;
        private bool _enableTransferSpeedLimit;
        private bool _useTransferSpeedOnlyInInterval;
        private DateTime _speedLimitStart;
        private DateTime _speedLimitEnd;
        /// <summary>
        /// Set by the editable setters and cleared after loading, applying and cancelling.
        /// </summary>
        private bool _dirty;
        private GarroTiaCommandDelegate _applyChanges;
        private GarroTiaCommandDelegate _transferSpeedLimitationCommand;
        private GarroTiaCommandDelegate _transferSpeedIntervalCommand;

        public PerformanceConfigurationViewModelBase(IViewModelSelector modelSelector)
            : base(modelSelector)
        {
            SetOriginalValues();
            // Loading goes through setters that set Dirty to true, so it is cleared here.
            Dirty = false;
        }

        protected override void SetOriginalValues()
        {
            var preferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;

            // MaxSpeed must be assigned before Ticks, because CreateTicks reads _maxSpeed.
            MaxSpeed = 1024d;
            Ticks = new DoubleCollection(CreateTicks(_maxSpeed));
            EnableTransferSpeedLimit = preferences.Server.IsCustomBandwidthUsage;
            TransferSpeed = preferences.Server.TransferSpeed;
            // The stored flag has the opposite meaning: "use always" true means the interval-only
            // option is false.
            UseTransferSpeedOnlyInInterval = !preferences.Server.UseAlwaysOptionalTransferSpeed;
            // The stored TimeSpan is added to today's midnight; a start of 08:30 becomes today at
            // 08:30.
            SpeedLimitStart = DateTime.Today.Add(preferences.Server.OptionalTransferSpeedStartTime);
            SpeedLimitEnd = DateTime.Today.Add(preferences.Server.OptionalTransferSpeedEndTime);
        }

        public override void ApplyChanges()
        {
            // If synchronization fails, the edits are reverted and nothing is written.
            if (!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();
                return;
            }
            var preferences = _modelSelector.RemotingClientInstance.ApplicationPreferences;

            preferences.Server.IsCustomBandwidthUsage = EnableTransferSpeedLimit;
            preferences.Server.TransferSpeed = TransferSpeed;
            preferences.Server.UseAlwaysOptionalTransferSpeed = !UseTransferSpeedOnlyInInterval;
            // Only the time of day goes back to the preferences; the date part is dropped.
            preferences.Server.OptionalTransferSpeedStartTime = SpeedLimitStart.TimeOfDay;
            preferences.Server.OptionalTransferSpeedEndTime = SpeedLimitEnd.TimeOfDay;
            // Preferences are saved before the user action is logged and before the configuration
            // is saved.
            this._modelSelector.RemotingClientInstance.SavePreferences();
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.SavePreferences, this.GetActionContext());
            this._modelSelector.RemotingClientInstance.SaveConfiguration();
            Dirty = false;
        }
        public double MaxSpeed
        {
            get
            {
                return _maxSpeed;
            }
            set
            {
                // MaxSpeed is not persisted, so changing it does not mark the model dirty.
                if (_maxSpeed != value)
                {
                    _maxSpeed = value;
                    OnPropertyChanged("MaxSpeed");
                }
            }
        }

        public double TransferSpeed
        {
            get
            {
                return _transferSpeed;
            }
            set
            {
                if (_transferSpeed != value)
                {
                    _transferSpeed = value;
                    OnPropertyChanged("TransferSpeed");
                    Dirty = true;
                }
            }
        }
         public DoubleCollection Ticks
        {
            get
            {
                return _ticks;
            }
            set
            {
                // Collections are compared by reference, so the new collection built on every load
                // always raises a change.
                if (_ticks != value)
                {
                    _ticks = value;
                    OnPropertyChanged("Ticks");
                }
            }
        }

         public bool EnableTransferSpeedLimit
        {
            get
            {
                return _enableTransferSpeedLimit;
            }
            set
            {
                if (_enableTransferSpeedLimit != value)
                {
                    _enableTransferSpeedLimit = value;
                    OnPropertyChanged("EnableTransferSpeedLimit");
                    Dirty = true;
                }
            }
        }

          public bool UseTransferSpeedOnlyInInterval
        {
            get
            {
                return _useTransferSpeedOnlyInInterval;
            }
            set
            {
                if (value != _useTransferSpeedOnlyInInterval)
                {
                    _useTransferSpeedOnlyInInterval = value;
                    OnPropertyChanged("UseTransferSpeedOnlyInInterval");
                    Dirty = true;
                }
            }
        }
      
        public DateTime SpeedLimitStart
        {
            get
            {
                return _speedLimitStart;
            }
            set
            {
                if (_speedLimitStart != value)
                {
                    _speedLimitStart = value;
                    OnPropertyChanged("SpeedLimitStart");
                    Dirty = true;
                }
            }
        }

        public DateTime SpeedLimitEnd
        {
            get
            {
                return _speedLimitEnd;
            }
            set
            {
                if (_speedLimitEnd != value)
                {
                    _speedLimitEnd = value;
                    OnPropertyChanged("SpeedLimitEnd");
                    Dirty = true;
                }
            }
        }
       
        public bool Dirty
        {
            get
            {
                return _dirty;
            }
            // Unlike the other setters, this raises a change even when the value stays the same.
            set 
            {
                _dirty = value;
                OnPropertyChanged("Dirty");
            }
        }

        public ICommand ApplyChangesCommand 
        {
            get
            {
                if (_applyChanges == null)
                {
                    _applyChanges = new GarroTiaCommandDelegate(HistoryCommand.Save.ToString());
                    _applyChanges.ExecuteTargets += ApplyChanges;
                }
                return _applyChanges;
            }
        }
        public ICommand TransferSpeedLimitationCommand
        {
            get
            {
                if (_transferSpeedLimitationCommand == null)
                {
                    _transferSpeedLimitationCommand = new GarroTiaCommandDelegate(HistoryCommand.EnableTransferSpeedLimitation.ToString());
                    // The handler attached here does nothing; the command only carries its
                    // HistoryCommand name.
                    _transferSpeedLimitationCommand.ExecuteTargets += () => { };
                }
                return _transferSpeedLimitationCommand;
            }
        }
        public ICommand TransferSpeedIntervalCommand
        {
            get
            {
                if (_transferSpeedIntervalCommand == null)
                {
                    _transferSpeedIntervalCommand = new GarroTiaCommandDelegate(HistoryCommand.TransfespeedInterval.ToString());
                    // The handler attached here does nothing; the command only carries its
                    // HistoryCommand name.
                    _transferSpeedIntervalCommand.ExecuteTargets += () => { };
                }
                return _transferSpeedIntervalCommand;
            }
        }
        /// <summary>
        /// Yields 32 evenly spaced, truncated values from maxSpeed/32 up to maxSpeed, with no zero.
        /// For 1024 the step is 32, giving 32, 64, …, 1024. For 1000 the step is 31.25, giving 31,
        /// 62, 93, 125, and so on.
        /// </summary>
        private static IEnumerable<double> CreateTicks(double maxSpeed)
        {
            var freq = maxSpeed/32;
            for (var i = 1; i <= 32; i++)
            {
                yield return Math.Truncate(i*freq);
            }
        }
        #region implementations of ConfigurationViewModelBase

        public override bool IsDirty
        {
            get { return this.Dirty; }
        }

        public override void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        public override object GetActionContext()
        {
            // The window bounds are logged as times of day, matching what ApplyChanges stores.
            return new
            {
                    EnableTransferSpeedLimit=this.EnableTransferSpeedLimit,
                    TransferSpeed = this.TransferSpeed,
                    UseTransferSpeedOnlyInInterval = UseTransferSpeedOnlyInInterval,
                    SpeedLimitStart = SpeedLimitStart.TimeOfDay,
                    SpeedLimitEnd = SpeedLimitEnd.TimeOfDay
            };
        }

        #endregion
    }
}
