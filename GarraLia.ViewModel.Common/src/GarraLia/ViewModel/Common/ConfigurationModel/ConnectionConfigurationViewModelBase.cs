/*
 * Edits the connection settings (the maximum connection retry value and whether remote browsing is
 * allowed) together with a nested ProxyViewModel, and writes them through the remoting client.
 * SetOriginalValues reads the current preferences and builds a fresh proxy model, subscribing to
 * it so that a proxy "Dirty" change is re-raised as this model's Dirty. ApplyChanges first
 * synchronizes the configuration and reverts every edit if that fails. It then validates and saves
 * the proxy only when the proxy changed, and finally writes the retry value and the browsing flag.
 * Dirty is true when either this model's own flag or the proxy's flag is set.
 */
using System.ComponentModel;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingClient;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
    public class ConnectionConfigurationViewModelBase : ConfigurationViewModelBase
    {
        private ProxyViewModel _proxy;
        /// <summary>
        /// Holds the stored retry value, which is six times the duration shown through
        /// MaxRetryDuration.
        /// </summary>
        private int _maxConnexionRetry;
        private bool _dirty;
        private bool _remoteBrowsingAllowed;

        public ConnectionConfigurationViewModelBase(IViewModelSelector modelselector)
          : base(modelselector)
        {
            SetOriginalValues();
            Dirty = false;
        }

        protected override void SetOriginalValues()
        {
            // Reads the raw stored value; MaxRetryDuration divides it by 6 for display.
            _maxConnexionRetry = _modelSelector.RemotingClientInstance.LocalApplicationPref.MaxConnectionRetry;
            _remoteBrowsingAllowed = _modelSelector.RemotingClientInstance.ServerApplicationPref.RemoteBrowsingAllowed;
            // A new proxy model is built on every load or cancel, so proxy edits are dropped along
            // with this model's edits.
            Proxy = new ProxyViewModel(_modelSelector);
            Proxy.PropertyChanged += Proxy_PropertyChanged;
        }

        private void Proxy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the proxy's Dirty change is forwarded, so bindings on this model's Dirty also
            // see proxy edits.
            if (e.PropertyName == "Dirty")
                OnPropertyChanged("Dirty");
        }

        public override void ApplyChanges()
        {
            // If the configuration cannot be synchronized, all local edits are reverted and
            // nothing is written.
            if (!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();
                return;
            }

            if (Proxy.Dirty)
            {
                string message;
                // An invalid proxy stops the whole apply: the retry value and the browsing flag
                // are not written either, and Dirty stays set.
                if (!Proxy.IsValid(out message))
                {
                    GetService<IDialogService>().ShowMessage(message, Strings.connection_titleproxyerror);
                    return;
                }
                Proxy.Save();
                UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ModifyProxy, GetActionContext());

                // Records the proxy change in the command history under this class's runtime type
                // name.
                _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand { CommandName = HistoryCommand.ModifyProxy.ToString(), ScreenName = GetType().Name });
            }

            // Runs on every successful apply, even when only the proxy changed.
            _modelSelector.RemotingClientInstance.SetPreferencesAgent(_maxConnexionRetry, _remoteBrowsingAllowed);
            Dirty = false;
        }

        public ProxyViewModel Proxy
        {
            get { return _proxy; }
            set
            {
                SetProperty(ref _proxy, value, "Proxy");
            }
        }

        public bool Dirty
        {
            // Both flags are evaluated, so _proxy must already be set; the constructor ensures
            // this by calling SetOriginalValues before Dirty is read.
            get { return _dirty | _proxy.Dirty; }
            set { SetProperty(ref _dirty, value, "Dirty"); }
        }

        public bool RemoteBrowsingAllowed
        {
            get { return _remoteBrowsingAllowed; }
            set
            {
                if (SetProperty(ref _remoteBrowsingAllowed, value, "RemoteBrowsingAllowed"))
                    Dirty = true;
            }
        }

        /// <summary>
        /// Get/set the max retry duration
        /// </summary>
        public int MaxRetryDuration
        {
            // Integer division truncates: a stored 30 shows as 5, and a stored 31 also shows as 5.
            get { return _maxConnexionRetry / 6; }
            set
            {
                // Stores the value times six, so setting 5 stores 30; Dirty is set only when
                // SetProperty reports a change.
                if (SetProperty(ref _maxConnexionRetry, value * 6, "MaxRetryDuration"))
                    Dirty = true;
            }
        }

        /// <summary>
        /// Return if model can change the password
        /// </summary>
        public bool CanChangePassword => _modelSelector.RemotingClientInstance.GetSoftwareConfiguration().CanChangePassword;

        /// <summary>
        /// Lets the base configuration class query unsaved state through the combined Dirty.
        /// </summary>
        public override bool IsDirty => Dirty;

        public override void CancelChanges()
        {
            // Reloads from the preferences, which also replaces the proxy model, then clears the
            // local flag.
            SetOriginalValues();
            Dirty = false;
        }

        /// <summary>
        /// Only the proxy's context is logged; the retry value and browsing flag are not included.
        /// </summary>
        public override object GetActionContext()
        {
            return new
            {
                Proxy = Proxy.GetActionContext()
            };
        }
    }
}
