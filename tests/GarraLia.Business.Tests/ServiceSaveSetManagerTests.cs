using System;
using System.Collections.Generic;
using GarraLia.Business.Preferences;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Services;
using Unity;
using Xunit;

namespace GarraLia.Business.Tests
{
    public class ServiceSaveSetManagerTests
    {
        /// <summary>
        /// A save set the server created is held by the manager and written to the configuration;
        /// a rename goes to the server first, then to the set and its stored info; a deleted set is
        /// no longer found.
        /// </summary>
        [Fact]
        public void A_save_set_is_created_renamed_and_deleted()
        {
            var container = Wiring.Container();
            container.RegisterInstance(new SoftwareConfig());
            var preferences = new PreferencesManager(container, Wiring.NewFolder());
            container.RegisterInstance<IPreferencesManager>(preferences);
            preferences.SetLocalPrefEncryptionCipherKey(container.Resolve<ICryptoManager>().LocalEncrypt("pass phrase"));

            var renamedOnServer = new List<string>();
            container.RegisterInstance(Fake.Of<IHttpProtocolProvider>(new Dictionary<string, Func<object[], object>>
            {
                ["RenameSaveSet"] = a => { renamedOnServer.Add((string)a[1]); return null; }
            }));
            var element = new SaveSetElement
            {
                Id = 41,
                Name = "Documents",
                StorageType = SaveSetStorageType.Online,
                Config = new BackupConfig { HashType = "SHA1", CipherAlgo = "AES", CipherMode = "CBC", CipherPadding = "PKCS5Padding", CipherKeySize = 256 }
            };
            container.RegisterInstance(Fake.Of<IServiceConfig>(new Dictionary<string, Func<object[], object>>
            {
                ["GetSaveSets"] = a => new List<SaveSetElement> { element }
            }));
            container.RegisterInstance(Fake.Of<IMessage>());
            var manager = container.Resolve<ServiceSaveSetManager>();

            manager.CreateSaveSet(element, "3", false, 1, "", SaveSetType.FileLevel);
            Assert.Same(manager.GetSaveSet(41), manager.GetSaveSet("Documents"));
            Assert.Equal("Documents", preferences.GetSaveSetInfo(41).SaveSetName);

            manager.RenameSaveSet(41, "Papers");
            Assert.Equal(new[] { "Papers" }, renamedOnServer);
            Assert.Equal("Papers", manager.GetSaveSet(41).SaveSetName);
            Assert.Equal("Papers", preferences.GetSaveSetInfo(41).SaveSetName);
            Assert.Equal("Papers", element.Name);

            manager.DeleteSaveSet(manager.GetSaveSet(41));
            Assert.Null(manager.GetSaveSet(41));
            Assert.Empty(manager.GetSaveSetList());
        }
    }
}
