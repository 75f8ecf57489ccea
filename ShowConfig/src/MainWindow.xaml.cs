/*
 * Lets a user view and edit an encrypted configuration file through the Json editor control. The
 * constructor first merges the service's app settings over the tool's own, then asks for the
 * password and decrypts the file into the editor. Loading, saving and copying all pass through
 * CheckLogin, which caches the entered password in _cacheCredential. Files are read and written
 * with CryptoManager's local decryption and encryption. Saving is refused while the service is
 * running or starting.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using GarraLia.IOSystem.Impersonation;
using GarraLia.IOSystem.Services;

namespace ShowConfig
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Holds the password entered this session. Empty means the next CheckLogin prompts again,
        /// and a wrong entry is cleared so the prompt repeats.
        /// </summary>
        private string _cacheCredential;

        // The tool's own settings, with the service's copied over them (ConfigurationManager.AppSettings is read-only).
        private readonly NameValueCollection _appSettings = new NameValueCollection(ConfigurationManager.AppSettings);

        public MainWindow()
        {
            InitializeComponent();

            // Must run before LoadConfig, because GetConfigPath and ServiceIsStarted read values
            // that this step copies into _appSettings.
            ReadInstance();
            LoadConfig();
            txtFileName.Text = GetConfigPath();
        }

        private void ReadInstance()
        {
            // Relative paths resolve against the working directory, and the first existing file
            // wins because of the break below.
            var paths = new[] {"GarraLia.RemotingService.exe", "GarraLia.RemotingService.exe"}; 
            foreach (var filePath in paths)
            {
                if (System.IO.File.Exists(filePath))
                {
                    var configuration = ConfigurationManager.OpenExeConfiguration(filePath);
                    foreach (KeyValueConfigurationElement setting in configuration.AppSettings.Settings)
                    {
                        // Keys the service defines replace the tool's own value; keys it lacks
                        // keep the tool's value.
                        _appSettings[setting.Key] = setting.Value;
                    }
                    break; 
                }
            }
        }

        private void LoadConfig()
        {
            if (!CheckLogin()) return;
            try
            {
                Json.Body = Encoding.UTF8.GetBytes(ReadConfigFile());
            }
            catch (Exception ex)
            {
                // Errors from reading or decrypting the file end up here, and Json.Body then keeps
                // its previous content.
                MessageBox.Show(string.Format("Cannot load configuration from {0}", ex.Message));
            }
        }

        private string ReadConfigFile()
        {
            var filename = GetConfigPath();
            // A missing file yields an empty string, so the editor is cleared instead of raising
            // an error.
            if (System.IO.File.Exists(filename))
            {
                using (var input = System.IO.File.OpenRead(filename))
                {
                    var bytes = new byte[input.Length];
                    input.Read(bytes, 0, (int) input.Length);
                    return Encoding.UTF8.GetString(new CryptoManager().LocalDecrypt(bytes));
                }
            }
            return string.Empty;
        }

        private void SaveConfigFile()
        {
            if (!CheckLogin()) return;
            try
            {
                // FileMode.Create truncates an existing file, so the encrypted output fully
                // replaces the old content.
                using (var output = System.IO.File.Open(GetConfigPath(), System.IO.FileMode.Create))
                {
                    var content = Encoding.UTF8.GetString(Json.Body);
                    var bytes = new CryptoManager().LocalEncrypt(Encoding.UTF8.GetBytes(content));
                    output.Write(bytes, 0, bytes.Length);
                }
                MessageBox.Show(string.Format("Configuration saved to file {0}", GetConfigPath()));
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Cannot save configuration file, {0}", ex.Message));
            }
        }

        private bool ServiceIsStarted()
        {
            // When no ServiceName setting was merged in by ReadInstance, the default name is used.
            var serviceName = _appSettings["ServiceName"] ?? "GarraLia Service";
            var serviceController = new ServiceController(serviceName);
            try
            {
                // The list is checked first, so a service that is not installed counts as not
                // started. Any exception also returns false, which lets DoSave go ahead.
                if (ServiceController.GetServices().All(s => s.DisplayName != serviceName)) return false;
                return serviceController.Status == ServiceControllerStatus.Running ||
                       serviceController.Status == ServiceControllerStatus.StartPending;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
                return false;
            }
        }


        private string GetConfigPath()
        {
            // A Configuration.bin in the working directory takes precedence over the DataFolder
            // location read through RegistryHelper.
            if (System.IO.File.Exists("Configuration.bin")) return System.IO.Path.GetFullPath("Configuration.bin");
            var commonApplicationData = new RegistryHelper().GetKeyValue("DataFolder", SpecialFolder.CommonApplicationData);
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(commonApplicationData, "Configuration.bin"));
        }

        private void DoRefresh(object sender, RoutedEventArgs e)
        {
            LoadConfig();
        }

        private void DoCopyToClipboard(object sender, RoutedEventArgs e)
        {
            // This copies the decrypted file on disk, not the editor's current text, and needs the
            // password.
            if (!CheckLogin()) return;
            System.Windows.Clipboard.SetText(ReadConfigFile());
        }

        private void DoSave(object sender, RoutedEventArgs e)
        {
            if (ServiceIsStarted())
            {
                MessageBox.Show("Backup service should be stopped to update configuration");
                return;
            }
            SaveConfigFile();
        }

        private void DoPasteFromClipboard(object sender, RoutedEventArgs e)
        {
            // Pasted text replaces the editor content without a password check and without
            // touching the file.
            Json.Body = Encoding.UTF8.GetBytes(System.Windows.Clipboard.GetText());
            SaveButton.IsEnabled = false;
        }

        private bool CheckLogin()
        {
            // The password dialog opens only when nothing is cached, so after one correct entry
            // later calls do not prompt.
            if (string.IsNullOrEmpty(_cacheCredential))
            {
                var loginWindow = new EnterPassword();
                loginWindow.ShowDialog();
                _cacheCredential = loginWindow.Password;
            }
            var checkLogin = _cacheCredential == "PASSWORD_PLACEHOLDER";
            if (!checkLogin) _cacheCredential = "";
            return checkLogin; 
        }
    }
}
