using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GarraLia.Business.Preferences;
using GarraLia.IOSystem.Services;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;
using Xunit;

namespace GarraLia.Business.Tests
{
    public class PreferencesManagerTests
    {
        /// <summary>
        /// The configuration is written encrypted to Configuration.bin in the data folder, and a
        /// new start of a configured client reads it back.
        /// </summary>
        [Fact]
        public void The_configuration_is_saved_encrypted_and_loaded_back_at_the_next_start()
        {
            var localConfig = new MemoryLocalConfig();
            var container = Wiring.Container(localConfig);
            container.RegisterInstance(new SoftwareConfig());
            var folder = Wiring.NewFolder();

            var preferences = ConfiguredWithDocuments(container, folder);
            preferences.SetConfPrefEmail("owner@example.org");
            Assert.True(preferences.SaveConfiguration(false));

            var file = Path.Combine(folder, "Configuration.bin");
            Assert.DoesNotContain("owner@example.org", Encoding.UTF8.GetString(File.ReadAllBytes(file)));

            var reloaded = new PreferencesManager(container, folder);
            Assert.Equal("owner@example.org", reloaded.ServerPref.Email);
            Assert.Equal("Documents", reloaded.GetSaveSetInfo(12).SaveSetName);
        }

        /// <summary>
        /// A configuration file that cannot be decrypted is not used: the client starts from a
        /// fresh configuration with no save set.
        /// </summary>
        [Fact]
        public void An_unreadable_configuration_file_gives_a_fresh_configuration()
        {
            var localConfig = new MemoryLocalConfig();
            var container = Wiring.Container(localConfig);
            container.RegisterInstance(new SoftwareConfig());
            var folder = Wiring.NewFolder();
            localConfig.Values["IsConfigured"] = 1;
            File.WriteAllBytes(Path.Combine(folder, "Configuration.bin"), Encoding.UTF8.GetBytes("not encrypted"));

            var preferences = new PreferencesManager(container, folder);

            Assert.True(preferences.LocalPref.IsConfigured);
            Assert.Null(preferences.GetSaveSetInfo(12));
        }

        /// <summary>
        /// A save whose encryption fails reports false and leaves the configuration saved before
        /// it in place, so the next start still finds the save set.
        /// </summary>
        [Fact]
        public void A_failed_save_keeps_the_configuration_saved_before()
        {
            var localConfig = new MemoryLocalConfig();
            var container = Wiring.Container(localConfig);
            container.RegisterInstance(new SoftwareConfig());
            var folder = Wiring.NewFolder();

            var preferences = ConfiguredWithDocuments(container, folder);
            Assert.True(preferences.SaveConfiguration(false));

            container.RegisterInstance<ICryptoManager>(new FailingLocalEncryption());
            preferences.SetSaveSetInfo(13, "Pictures", "3", "5.0.0.0", false, 1, SaveSetStorageType.Online, "", SaveSetType.FileLevel);
            Assert.False(preferences.SaveConfiguration(false));

            container.RegisterInstance<ICryptoManager>(new CryptoManager());
            var reloaded = new PreferencesManager(container, folder);
            Assert.Equal("Documents", reloaded.GetSaveSetInfo(12)?.SaveSetName);
        }

        /// <summary>
        /// A credential changed since the last local save is sent to the server with its
        /// password, and the configuration downloaded back gives that password.
        /// </summary>
        [Fact]
        public void A_credential_sent_to_the_server_comes_back_with_its_password()
        {
            var container = Wiring.Container();
            container.RegisterInstance(new SoftwareConfig());
            container.RegisterInstance(Fake.Of<IGroupBrowserManager>());
            string sent = null;
            container.RegisterInstance(Fake.Of<IHttpProtocolProvider>(new Dictionary<string, Func<object[], object>>
            {
                ["SendAccountConfiguration"] = a => sent = ((StreamReader)a[0]).ReadToEnd(),
                ["GetAccountConfiguration"] = a => new MemoryStream(Encoding.UTF8.GetBytes(sent))
            }));
            var preferences = new PreferencesManager(container, Wiring.NewFolder());
            container.RegisterInstance<IPreferencesManager>(preferences);

            preferences.ImpersonationConfig.SetCredentials(new ImpersonationCredentials { Domain = "OFFICE", UserName = "bob", Password = "first" });
            preferences.SendConfigurationToServer();
            preferences.GetConfigurationFromServer();

            Assert.Equal("first", preferences.ImpersonationConfig.Credentials[0].Password);
        }

        /// <summary>A configured client whose configuration holds the save set 12 "Documents".</summary>
        private static PreferencesManager ConfiguredWithDocuments(IUnityContainer container, string folder)
        {
            var preferences = new PreferencesManager(container, folder);
            container.RegisterInstance<IPreferencesManager>(preferences);
            preferences.SetSaveSetInfo(12, "Documents", "3", "5.0.0.0", false, 1, SaveSetStorageType.Online, "", SaveSetType.FileLevel);
            preferences.SetLocalPrefIsConfigured(true);
            preferences.SaveLocalApplicationPreferences();
            return preferences;
        }

        /// <summary>The machine's local encryption of whole buffers fails; the rest works.</summary>
        private class FailingLocalEncryption : ICryptoManager
        {
            private readonly CryptoManager _crypto = new CryptoManager();
            public string LocalEncrypt(string plainText) => _crypto.LocalEncrypt(plainText);
            public byte[] LocalEncrypt(byte[] plainBuffer) => throw new IOException("encryption failed");
            public string LocalDecrypt(string cipherText) => _crypto.LocalDecrypt(cipherText);
            public byte[] LocalDecrypt(byte[] plainBuffer) => _crypto.LocalDecrypt(plainBuffer);
            public string ServerEncrypt(string txt) => _crypto.ServerEncrypt(txt);
            public string ServerDecrypt(string encrypted) => _crypto.ServerDecrypt(encrypted);
            public ICryptoService CreateCryptoService(string cypherKey, BackupConfig config) => _crypto.CreateCryptoService(cypherKey, config);
        }
    }
}
