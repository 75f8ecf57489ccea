/*
 * Edits the local proxy settings held in the remoting client's application preferences.
 * SetOriginalValues loads them into bindable properties, and each setter raises a change
 * notification and marks the view Dirty. Because loading through the setters sets Dirty, the
 * constructor and CancelChanges clear it afterwards. IsValid hands the values to the client's
 * ChangeProxySettings and treats a false result as invalid, and Save calls it again before writing
 * the values back with the password encrypted. CanExit ties these together by asking, when Dirty,
 * whether to save, discard or stay.
 */
using GarroTia.Common;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business.Preferences;
using System;
using System.Windows;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
    public class ProxyViewModel : ViewModelBase
    {

        #region Protected Fields

        protected IViewModelSelector _modelSelector;
        protected bool _useProxy;
        protected bool _dontUseProxy;
        protected string _proxyHostName;
        protected int _proxyTCPPort;
        protected string _proxyUserName;
        protected string _proxyPassword;
        protected string _proxyDomain;
        protected bool _dirty;

        #endregion Protected Fields

        #region Constructor Dispose

        public ProxyViewModel(IViewModelSelector modelselector)
        {

            _modelSelector = modelselector;
            this.SetOriginalValues();
            // Loading goes through the property setters, which set Dirty, so Dirty is cleared
            // afterwards to start unchanged.
            this.Dirty = false;
        }

        public override bool CanExit()
        {
            if (Dirty)
            {
                MessageBoxResult dialogres = this.GetService<IDialogService>().ShowMessage(
                    Localization.Strings.configuration_canexitwarningmessage,
                    Localization.Strings.configuration_exitcaption,
                    MessageBoxButton.YesNoCancel);
                // Yes saves only if IsValid passes, and otherwise shows the error and stays; No
                // leaves without saving; Cancel or any other answer stays on the view.
                switch (dialogres)
                {
                    case MessageBoxResult.Yes:
                        {
                            string errorMessage;
                            if (this.IsValid(out errorMessage))
                            {
                                this.Save();
                                return true;
                            }
                            else
                            {
                                this.GetService<IDialogService>().ShowMessage(errorMessage);
                                return false;
                            }
                        }
                    case MessageBoxResult.No:
                        return true;
                    default:
                        return false;
                }
            }

            return base.CanExit();
        }

        protected void SetOriginalValues()
        {

            IRemotingClient RemotingClient = this.GetService<IRemotingClient>();
            IApplicationPreferences ap = ((IRemotingConfig)RemotingClient).ApplicationPreferences;
            this.UseProxy = ap.Local.UseProxy;
            // Assigned explicitly so both radio flags match the stored value; for example, with a
            // stored false, the UseProxy setter sees no change and would leave DontUseProxy at its
            // initial false.
            this.DontUseProxy = !ap.Local.UseProxy;
            this.ProxyHostName = ap.Local.ProxyHostName;
            // Negative stored ports are shown as 0; for example, -1 loads as 0.
            this.ProxyTCPPort = ap.Local.ProxyTCPPort < 0 ? 0 : ap.Local.ProxyTCPPort;
            this.ProxyUserName = ap.Local.ProxyUserName;
            // The preference holds the password encrypted by CryptoManager; Save encrypts it again
            // with LocalEncrypt.
            this.ProxyPassword = CryptoManager.LocalDecrypt(ap.Local.ProxyPassword);
            this.ProxyDomain = ap.Local.ProxyDomain;
        }

        #endregion Constructor Dispose

        #region Public Properties

        /// <summary>
        /// if the computer must be connected using a proxy
        /// </summary>
        public bool UseProxy
        {
            get
            {
                return _useProxy;
            }

            set
            {
                if (_useProxy != value)
                {
                    _useProxy = value;
                    this.OnPropertyChanged("UseProxy");
                    // The two flags mirror each other, and the recursion stops at the equality
                    // check: setting UseProxy true sets DontUseProxy false, whose setter calls
                    // UseProxy = true, which is unchanged and returns.
                    this.DontUseProxy = !value;
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// the radio button for not using Proxy is not saved inside the ini save the opposite state of UseProxy
        /// </summary>
        public bool DontUseProxy
        {
            get
            {
                return _dontUseProxy;
            }

            set
            {
                if (value != _dontUseProxy)
                {
                    _dontUseProxy = value;
                    this.OnPropertyChanged("DontUseProxy");
                    this.UseProxy = !value;
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// Proxy Hostname
        /// </summary>
        public string ProxyHostName
        {
            get
            {
                return _proxyHostName;
            }

            set
            {
                if (_proxyHostName != value)
                {
                    _proxyHostName = value;
                    this.OnPropertyChanged("ProxyHostName");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// Proxy Tcp Port
        /// </summary>
        public int ProxyTCPPort
        {
            get
            {
                return _proxyTCPPort;
            }

            set
            {
                if (_proxyTCPPort != value)
                {
                    _proxyTCPPort = value;
                    this.OnPropertyChanged("ProxyTCPPort");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// UserName for Proxy
        /// </summary>
        public string ProxyUserName
        {
            get
            {
                return _proxyUserName;
            }

            set
            {
                if (_proxyUserName != value)
                {
                    _proxyUserName = value;
                    this.OnPropertyChanged("ProxyUserName");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// User Password for Proxy
        /// </summary>
        public string ProxyPassword
        {
            get
            {
                return _proxyPassword;
            }

            set
            {
                if (_proxyPassword != value)
                {
                    _proxyPassword = value;
                    this.OnPropertyChanged("ProxyPassword");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// Proxy Domain Name
        /// </summary>
        public string ProxyDomain
        {
            get
            {
                return _proxyDomain;
            }

            set
            {
                if (_proxyDomain != value)
                {
                    _proxyDomain = value;
                    this.OnPropertyChanged("ProxyDomain");
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// used to know if some data of the view has been changed
        /// </summary>
        public bool Dirty
        {
            get
            {
                return _dirty;
            }
            set
            {
                // Always notifies, even when the value is unchanged.
                _dirty = value;
                this.OnPropertyChanged("Dirty");
            }
        }

        #endregion Public Properties

        #region Public Methods


        /// <summary>
        /// Cancel modification and restore original values
        /// </summary>
        public void CancelChanges()
        {
            // Reloading through the setters sets Dirty, so it is cleared afterwards.
            this.SetOriginalValues();
            this.Dirty = false;
        }
        /// <summary>
        /// Check if the entered values are correct
        /// </summary>
        public bool IsValid(out string errorMessage)
        {
            // Validity is judged only by whether the client accepts the settings through
            // ChangeProxySettings; a false return yields the proxy error text.
            errorMessage = "";
            IRemotingClient RemotingClient = this.GetService<IRemotingClient>();
            if (!((IRemotingConfig)RemotingClient).ChangeProxySettings(this.UseProxy, this.ProxyHostName, this.ProxyTCPPort, this.ProxyUserName, this.ProxyPassword, this.ProxyDomain))
            {
                errorMessage = Localization.Strings.connection_proxyerror;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Save changes of proxy in the client
        /// </summary>
        public void Save()
        {
            // Nothing is sent or written when nothing changed, but Dirty is cleared either way.
            if (Dirty)
            {
                // Applies the settings to the client again without checking the result, then
                // stores them in the local preferences.
                IRemotingClient RemotingClient = this.GetService<IRemotingClient>();
                ((IRemotingConfig)RemotingClient).ChangeProxySettings(this.UseProxy, this.ProxyHostName, this.ProxyTCPPort, this.ProxyUserName, this.ProxyPassword, this.ProxyDomain);
                IApplicationPreferences ap = ((IRemotingConfig)RemotingClient).ApplicationPreferences;
                ap.Local.UseProxy = this.UseProxy;
                ap.Local.ProxyHostName = this.ProxyHostName;
                ap.Local.ProxyTCPPort = this.ProxyTCPPort;
                ap.Local.ProxyUserName = this.ProxyUserName;
                // Encrypted before storing, matching the LocalDecrypt in SetOriginalValues.
                ap.Local.ProxyPassword = CryptoManager.LocalEncrypt(this.ProxyPassword);
                ap.Local.ProxyDomain = this.ProxyDomain;
            }
            this.Dirty = false;
        }
        #endregion Public Methods

        #region Overrides

        public override object GetActionContext()
        {
            // Tuple order is UseProxy, host, domain, user name, port; the password is not
            // included.
            return new Tuple<bool, string, string, string, int>(this.UseProxy, this.ProxyHostName, this.ProxyDomain, this.ProxyUserName, this.ProxyTCPPort);
        }

        #endregion Overrides
    }
}
