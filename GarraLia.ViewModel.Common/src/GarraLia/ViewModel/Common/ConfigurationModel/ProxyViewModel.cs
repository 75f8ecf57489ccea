/*
 * Edits the local proxy preferences. Values load from the remoting client's local application
 * preferences, and every setter marks the model dirty when its value changes. CanExit offers to
 * save dirty changes, and both validation and saving apply the settings through
 * ChangeProxySettings. UseProxy and DontUseProxy always mirror each other.
 */
using System.Windows;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Preferences;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
	public class ProxyViewModel : ViewModelBase
	{
		protected IViewModelSelector _modelSelector;
		protected bool _useProxy;
		protected bool _dontUseProxy;
		protected string _proxyHostName;
		protected int _proxyTCPPort;
		protected string _proxyUserName;
		protected string _proxyPassword;
		protected string _proxyDomain;
		protected bool _dirty;

		public ProxyViewModel(IViewModelSelector modelselector)
		{
			_modelSelector = modelselector;
			SetOriginalValues();
			// Loading goes through the setters, which set Dirty, so it is cleared afterwards.
			Dirty = false;
		}

		public override bool CanExit()
		{
			if (Dirty)
			{
				MessageBoxResult mbr = GetService<IDialogService>().ShowMessage(Strings.configuration_canexitwarningmessage,
					Strings.configuration_exitcaption, MessageBoxButton.YesNoCancel);
				// Yes validates and saves, No leaves without saving, and Cancel or closing the box
				// stays.
				switch (mbr)
				{
					case MessageBoxResult.Yes:
						string errorMessage;
						// IsValid already applies the settings; Save applies them again because
						// Dirty is still set.
						if (IsValid(out errorMessage))
						{
							Save();
							return true;
						}
						else
						{
							GetService<IDialogService>().ShowMessage(errorMessage);
							return false;
						}
					case MessageBoxResult.No:
						return true;
					default:
						return false;
				}
			}
			else
				return base.CanExit();
		}

		protected void SetOriginalValues()
		{
			IRemotingClient remotingClient = GetService<IRemotingClient>();
			IRemotingLocalApplicationPref localAppPref = remotingClient.LocalApplicationPref;
			UseProxy = localAppPref.UseProxy;
			DontUseProxy = !localAppPref.UseProxy;
			ProxyHostName = localAppPref.ProxyHostName;
			// A negative stored port is shown as 0.
			ProxyTCPPort = (localAppPref.ProxyTCPPort < 0 ? 0 : localAppPref.ProxyTCPPort);
			ProxyUserName = localAppPref.ProxyUserName;
			// The stored proxy password is encrypted locally and decrypted here for editing.
			ProxyPassword = remotingClient.CryptoLocalDecrypt(localAppPref.ProxyPassword);
			ProxyDomain = localAppPref.ProxyDomain;
		}

		public bool UseProxy
		{
			get { return _useProxy; }
			set
			{
				if (_useProxy != value)
				{
					_useProxy = value;
					OnPropertyChanged("UseProxy");
					// The mirror stops after one step: setting UseProxy to true sets DontUseProxy
					// to false, whose setter calls UseProxy with true, and that call finds no
					// change.
					DontUseProxy = !value;
					Dirty = true;
				}
			}
		}

		public bool DontUseProxy
		{
			get { return _dontUseProxy; }
			set
			{
				if (value != _dontUseProxy)
				{
					_dontUseProxy = value;
					OnPropertyChanged("DontUseProxy");
					UseProxy = !value;
					Dirty = true;
				}
			}
		}

		public string ProxyHostName
		{
			get { return _proxyHostName; }
			set
			{
				if (_proxyHostName != value)
				{
					_proxyHostName = value;
					OnPropertyChanged("ProxyHostName");
					Dirty = true;
				}
			}
		}

		public int ProxyTCPPort
		{
			get { return _proxyTCPPort; }
			set
			{
				if (_proxyTCPPort != value)
				{
					_proxyTCPPort = value;
					OnPropertyChanged("ProxyTCPPort");
					Dirty = true;
				}
			}
		}

		public string ProxyUserName
		{
			get { return _proxyUserName; }
			set
			{
				if (_proxyUserName != value)
				{
					_proxyUserName = value;
					OnPropertyChanged("ProxyUserName");
					Dirty = true;
				}
			}
		}

		public string ProxyPassword
		{
			get { return _proxyPassword; }
			set
			{
				if (_proxyPassword != value)
				{
					_proxyPassword = value;
					OnPropertyChanged("ProxyPassword");
					Dirty = true;
				}
			}
		}

		public string ProxyDomain
		{
			get { return _proxyDomain; }
			set
			{
				if (_proxyDomain != value)
				{
					_proxyDomain = value;
					OnPropertyChanged("ProxyDomain");
					Dirty = true;
				}
			}
		}

		public bool Dirty
		{
			get { return _dirty; }
			set
			{
				// Notifies even when the value is unchanged.
				_dirty = value;
				OnPropertyChanged("Dirty");
			}
		}

		public override void CancelChanges()
		{
			SetOriginalValues();
			Dirty = false;
		}

		public bool IsValid(out string errorMessage)
		{
			errorMessage = "";
			IRemotingClient client = GetService<IRemotingClient>();

			// Validation works by applying the settings through the client; a false result becomes
			// the proxy error message.
			if (client.ChangeProxySettings(UseProxy,
				ProxyHostName, ProxyTCPPort, ProxyUserName, ProxyPassword, ProxyDomain) == false)
			{
				errorMessage = Strings.connection_proxyerror;
				return false;
			}
			return true;
		}

		public void Save()
		{
			if (Dirty)
			{
				GetService<IRemotingClient>().ChangeProxySettings(UseProxy,
					ProxyHostName, ProxyTCPPort, ProxyUserName, ProxyPassword, ProxyDomain);
			}
			// Cleared even when nothing was applied.
			Dirty = false;
		}

		public override object GetActionContext()
		{
			// The context carries every proxy setting except the password.
			return new { useProxy = this.UseProxy, proxyHostName = this.ProxyHostName, proxyDomain = this.ProxyDomain, proxyUserName = this.ProxyUserName, proxyTCPPort = this.ProxyTCPPort };
		}
	}
}
