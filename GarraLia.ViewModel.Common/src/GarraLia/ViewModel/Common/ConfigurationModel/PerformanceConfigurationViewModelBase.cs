/*
 * Edits the transfer bandwidth settings: whether a speed limit applies, the limit itself, whether
 * it applies only within a daily time window, and that window's start and end. SetOriginalValues
 * loads these from the server preferences and fixes the slider maximum at 1024, with ticks derived
 * from it. The window times are stored as time-of-day spans but are edited as DateTime values on
 * today's date, and only their TimeOfDay is written back. UseTransferSpeedOnlyInInterval is the
 * negation of the stored UseAlwaysOptionalTransferSpeed flag and is negated again on save. Every
 * editable setter marks the model dirty, and ApplyChanges or CancelChanges clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GarraLia.RemotingClient;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
    public class PerformanceConfigurationViewModelBase : ConfigurationViewModelBase
    {
        private double _maxSpeed;
        private double _transferSpeed;
        private DoubleCollection _ticks;
        private bool _enableTransferSpeedLimit;
        private bool _useTransferSpeedOnlyInInterval;
        private DateTime _speedLimitStart;
        private DateTime _speedLimitEnd;
        private bool _dirty;

        private GarroTiaCommandDelegate _applyChanges;

        private GarroTiaCommandDelegate _transferSpeedLimitationCommand;
        private GarroTiaCommandDelegate _transferSpeedIntervalCommand;

        public PerformanceConfigurationViewModelBase(IViewModelSelector modelSelector)
          : base(modelSelector)
        {
            SetOriginalValues();
            Dirty = false;
        }

        protected override void SetOriginalValues()
        {
            IRemotingServerApplicationPref prefs = _modelSelector.RemotingClientInstance.ServerApplicationPref;
            // The slider maximum is fixed here rather than read from preferences; its setter does
            // not mark the model dirty.
            MaxSpeed = 1024;
            // Reads the field just set, so the ticks are 32, 64, … 1024.
            Ticks = new DoubleCollection(CreateTicks(_maxSpeed));

            // These setters mark the model dirty, so the constructor and CancelChanges clear the
            // flag after loading.
            EnableTransferSpeedLimit = prefs.IsCustomBandwidthUsage;

            TransferSpeed = prefs.TransferSpeed;
            // Inverted: the preference says the optional speed is always used, and this property
            // says the limit applies only inside the window.
            UseTransferSpeedOnlyInInterval = !prefs.UseAlwaysOptionalTransferSpeed;

#pragma warning disable ECS0018 // Déclarez et initialisez les variables séparément (Divide)
            // Rebuild the start date using only the time of day from the stored pref.
            SpeedLimitStart = DateTime.Today.Add(prefs.OptionalTransferSpeedStartTime);
            // Same as the start time: today's date plus the stored time of day.
            SpeedLimitEnd = DateTime.Today.Add(prefs.OptionalTransferSpeedEndTime);
#pragma warning restore ECS0018 // Déclarez et initialisez les variables séparément (Divide)
        }

        public override void ApplyChanges()
        {
            // If the configuration cannot be synchronized, all edits are reverted and nothing is
            // written.
            if (!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();
                return;
            }

            // The interval flag is negated back to the stored form, and only the times of day are
            // sent.
            _modelSelector.RemotingClientInstance.SetPreferencesPerformanceConfiguration(this.EnableTransferSpeedLimit, this.TransferSpeed, !this.UseTransferSpeedOnlyInInterval,
              this.SpeedLimitStart.TimeOfDay, this.SpeedLimitEnd.TimeOfDay);
            UserActionSerializer.AddUserAction(this._modelSelector.RemotingClientInstance, UserActionType.ModifyBandwidthUsage, this.GetActionContext());
            Dirty = false;
        }

        public double MaxSpeed
        {
            get { return _maxSpeed; }

            set
            {
                // Exact double comparison; only a changed value raises the notification.
                if (_maxSpeed != value)
                {
                    _maxSpeed = value;
                    OnPropertyChanged("MaxSpeed");
                }
            }
        }

        public double TransferSpeed
        {
            get { return _transferSpeed; }
            set
            {
                if (_transferSpeed != value)
                {
                    _transferSpeed = value;
                    OnPropertyChanged("TransferSpeed");
                    // Like the other editable setters, any real change marks the model dirty.
                    Dirty = true;
                }
            }
        }

        public DoubleCollection Ticks
        {
            get { return _ticks; }
            set
            {
                if (_ticks != value)
                {
                    _ticks = value;
                    OnPropertyChanged("Ticks");
                }
            }
        }

        public bool EnableTransferSpeedLimit
        {
            get { return _enableTransferSpeedLimit; }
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
            get { return _useTransferSpeedOnlyInInterval; }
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
            get { return _speedLimitStart; }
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
            get { return _speedLimitEnd; }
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
            get { return _dirty; }
            set
            {
                // Unlike the other setters, this one raises the notification even when the value
                // does not change.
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
                    _applyChanges = new GarroTiaCommandDelegate(HistoryCommand.ApplyChanges.ToString());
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
                    _transferSpeedLimitationCommand = new GarroTiaCommandDelegate(HistoryCommand.TransferSpeedLimitation.ToString());
                    // This command and TransferSpeedIntervalCommand register a named delegate
                    // whose handler does nothing.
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
                    _transferSpeedIntervalCommand = new GarroTiaCommandDelegate(HistoryCommand.TransferSpeedInterval.ToString());
                    _transferSpeedIntervalCommand.ExecuteTargets += () => { };
                }
                return _transferSpeedIntervalCommand;
            }
        }

        private static IEnumerable<double> CreateTicks(double maxSpeed)
        {
            // The range is split into 32 equal steps: 1024 / 32 = 32, giving ticks 32, 64, … 1024,
            // each truncated to a whole number.
            double freq = maxSpeed / 32;
            for (int i = 1; i <= 32; i++)
            {
                yield return Math.Truncate(i * freq);
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is not saved changes
        /// </summary>
        public override bool IsDirty => Dirty;

        public override void CancelChanges()
        {
            // Reloading marks the model dirty, so the flag is cleared afterwards.
            SetOriginalValues();
            Dirty = false;
        }

        /// <summary>
        /// Logs the settings with the times reduced to TimeOfDay, matching what ApplyChanges
        /// writes.
        /// </summary>
        public override object GetActionContext()
        {
            return new
            {
                EnableTransferLimit = this.EnableTransferSpeedLimit,
                TransferSpeed = this.TransferSpeed,
                UseTransferSpeedOnlyInInterval = this.UseTransferSpeedOnlyInInterval,
                SpeedLimitStart = this.SpeedLimitStart.TimeOfDay,
                SpeedLimitEnd = this.SpeedLimitEnd.TimeOfDay
            };
        }
    }
}
