using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Services;
using GarraLia.Utils;
using Unity;

namespace GarraLia.IOSystem.Impersonation
{
    /// <summary>
    /// Runs file work under the Windows account stored for a path (ImpersonationConfig of the
    /// preferences). A path without stored credentials, and every path on a system without Windows
    /// logon, is handled under the service's own account. Drive mappings are Windows network
    /// connections; none are known here, so mapping and its cache do nothing.
    /// </summary>
    public class WindowsImpersonation : IImpersonation
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private const int Logon32LogonNewCredentials = 9;
        private const int Logon32LogonInteractive = 2;
        private const int Logon32ProviderWinnt50 = 3;
        private const int Logon32ProviderDefault = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out SafeAccessTokenHandle token);

        private readonly ThreadLocal<int> _suppressed = new ThreadLocal<int>();
        private readonly ThreadLocal<int> _promptSuppressed = new ThreadLocal<int>();
        private readonly ThreadLocal<WindowsImpersonationContext> _current = new ThreadLocal<WindowsImpersonationContext>();

        [Dependency]
        public IUnityContainer Container { get; set; }

        public event EventHandler<NetworkShareCredentialsNeededEventArgs> NetworkShareCredentialsNeeded;

        private static bool CanLogon => Environment.OSVersion.Platform == PlatformID.Win32NT;

        private ImpersonationConfig Config => Container?.Resolve<IPreferencesManager>().ImpersonationConfig;

        public IDisposable Suppress()
        {
            _suppressed.Value++;
            return new DisposableAction(() => _suppressed.Value--);
        }

        public IDisposable SuppressPromptCredentials()
        {
            _promptSuppressed.Value++;
            return new DisposableAction(() => _promptSuppressed.Value--);
        }

        public void Revert()
        {
            var context = _current.Value;
            _current.Value = null;
            context?.Undo();
        }

        public bool IsAccessException(Exception ex)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e is UnauthorizedAccessException || e is SecurityException)
                    return true;
                // ERROR_ACCESS_DENIED, ERROR_LOGON_FAILURE and ERROR_NETWORK_ACCESS_DENIED.
                var hr = Marshal.GetHRForException(e);
                if (e is IOException && (hr == unchecked((int)0x80070005) || hr == unchecked((int)0x8007052E) || hr == unchecked((int)0x80070041)))
                    return true;
            }
            return false;
        }

        public void EnsureDriveMapped(string path)
        {
        }

        /// <summary>
        /// True when the failure was an access error and credentials for the path were supplied by
        /// the user through NetworkShareCredentialsNeeded, so the caller should try again. Never
        /// while prompts are suppressed, and never without Windows logon.
        /// </summary>
        public bool ForPath(string path, Exception accessException)
        {
            if (!CanLogon || string.IsNullOrEmpty(path) || _promptSuppressed.Value > 0 || !IsAccessException(accessException))
                return false;
            var handler = NetworkShareCredentialsNeeded;
            if (handler == null)
                return false;
            var args = new NetworkShareCredentialsNeededEventArgs(path) { ExistingCredentialsId = Config?.FindCredentialsForPath(path)?.Id };
            handler(this, args);
            if (!args.Handled || string.IsNullOrEmpty(args.Username))
                return false;
            var credentials = new ImpersonationCredentials { UserName = args.Username, Domain = args.Domain, Password = args.Password };
            if (!CheckCredentials(credentials))
                return false;
            Config?.SetCredentialsForPath(path, credentials);
            return true;
        }

        public void RefreshDriveMappingCache()
        {
        }

        public void RefreshDriveMappingCache(string sid)
        {
        }

        public Dictionary<string, string> GetDriveMapping(string sid)
        {
            return new Dictionary<string, string>();
        }

        public bool? CheckCredentials(string path, ImpersonationCredentials credentials)
        {
            if (!CheckCredentials(credentials))
                return false;
            try
            {
                using (Logon(credentials))
                    return Directory.Exists(path) || File.Exists(path);
            }
            catch (Exception ex)
            {
                _logger.Warn("Cannot check credentials for '{0}': {1}", path, ex.Message);
                return false;
            }
        }

        public bool CheckCredentials(ImpersonationCredentials credentials)
        {
            if (!CanLogon || credentials == null)
                return false;
            SafeAccessTokenHandle token;
            var ok = LogonUser(credentials.UserName, credentials.Domain ?? ".", credentials.Password, Logon32LogonInteractive, Logon32ProviderDefault, out token);
            token?.Dispose();
            return ok;
        }

        public void Execute(Action action, string path)
        {
            Execute(() =>
            {
                action();
                return true;
            }, path);
        }

        public T Execute<T>(Func<T> action, string path)
        {
            var credentials = FindCredentials(path);
            if (credentials == null)
                return action();
            using (Logon(credentials))
                return action();
        }

        /// <summary>
        /// A path inside the shadow copy takes the credentials of the live path it stands for.
        /// </summary>
        public T Execute<T>(Func<T> action, string path, string vssRoot, string pathRoot)
        {
            return Execute(action, FileSystem.AlphaFsPath.GetRegularPath(path, vssRoot, pathRoot));
        }

        public string GetCurrentIdentity()
        {
            if (!CanLogon)
                return Environment.UserName;
            using (var identity = WindowsIdentity.GetCurrent())
                return identity.ImpersonationLevel == TokenImpersonationLevel.Impersonation ? identity.User?.Value : identity.Name;
        }

        public IDisposable CreateWindowsImpersonationContext(Guid credId)
        {
            var credentials = Config?.Credentials.Find(c => c.Id == credId);
            if (credentials == null)
                throw new ArgumentException("Unknown credentials " + credId, nameof(credId));
            return Logon(credentials);
        }

        public void StartProcess(string command, ImpersonationCredentials cred)
        {
            if (!CanLogon)
                throw new PlatformNotSupportedException("Starting a process under another account needs Windows logon");
            var password = new SecureString();
            foreach (var c in cred.Password ?? string.Empty)
                password.AppendChar(c);
            var startInfo = new ProcessStartInfo(command)
            {
                UseShellExecute = false,
                UserName = cred.UserName,
                Domain = cred.Domain,
                Password = password,
                LoadUserProfile = true
            };
            using (var process = Process.Start(startInfo))
                process?.WaitForExit();
        }

        private ImpersonationCredentials FindCredentials(string path)
        {
            if (!CanLogon || string.IsNullOrEmpty(path) || _suppressed.Value > 0)
                return null;
            return Config?.FindCredentialsForPath(path);
        }

        /// <summary>
        /// Impersonates the account on this thread until the result is disposed (or Revert runs).
        /// </summary>
        private IDisposable Logon(ImpersonationCredentials credentials)
        {
            if (!CanLogon)
                throw new PlatformNotSupportedException("Windows logon is not available on this system");
            SafeAccessTokenHandle token;
            if (!LogonUser(credentials.UserName, credentials.Domain ?? ".", credentials.Password, Logon32LogonNewCredentials, Logon32ProviderWinnt50, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            var previous = _current.Value;
            var context = WindowsIdentity.Impersonate(token.DangerousGetHandle());
            _current.Value = context;
            return new DisposableAction(() =>
            {
                if (_current.Value == context)
                {
                    context.Undo();
                    _current.Value = previous;
                }
                token.Dispose();
            });
        }
    }
}
