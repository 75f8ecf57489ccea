using System.Collections.Generic;
using GarraLia.IOSystem.Services;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Services;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace GarraLia.IOSystem.Tests
{
    /// <summary>
    /// The service's settings in the (Mono-emulated) machine registry, and the machine serial
    /// that Locker derives from them.
    /// </summary>
    public class RegistryTests
    {
        public RegistryTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void DataFolderAndSettingsAreReadBack()
        {
            var registry = new RegistryHelper();
            Assert.Equal("", registry.GetKeyValue("NoSuchValue", ""));

            registry.SetKeyValue("DataFolder", "/srv/garralia");
            registry.SetKeyValue("MaxConnectionRetry", 3);

            // The service start reads the data folder like this.
            Assert.Equal("/srv/garralia", new RegistryHelper().GetKeyValue("DataFolder", ""));
            Assert.Equal(3, registry.GetAllValues()["MaxConnectionRetry"]);

            registry.DeleteValue("DataFolder");
            Assert.Equal("", registry.GetKeyValue("DataFolder", ""));
        }

        [Fact]
        public void CachedObjectsAreReadBack()
        {
            var registry = new RegistryHelper();
            registry.SetKeyValue("UserURI", "http://127.0.0.1:8080");
            registry.SaveToCache("SoftwareCache", new Dictionary<string, string> { { "edition", "pro" } });

            Assert.Equal("pro", registry.GetSavedCache<Dictionary<string, string>>("SoftwareCache")["edition"]);
            Assert.ThrowsAny<System.Exception>(() => registry.GetSavedCache<Dictionary<string, string>>("UserURI"));
        }

        [Fact]
        public void SigningOutTwiceResetsTheCacheWithoutError()
        {
            var registry = new RegistryHelper();
            registry.SaveToCache("ConfigurationCache", new Dictionary<string, string> { { "edition", "pro" } });
            registry.ResetCache();
            registry.ResetCache();

            Assert.ThrowsAny<System.Exception>(() => registry.GetSavedCache<Dictionary<string, string>>("ConfigurationCache"));
        }

        [Fact]
        public void SerialOverrideWinsOverTheStoredSerial()
        {
            var container = new UnityContainer();
            container.RegisterType<ILocalConfig, RegistryHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServicePlatformFactory, ServicePlatformFactory>(new ContainerControlledLifetimeManager());
            var config = container.Resolve<ILocalConfig>();
            config.SetKeyValue("ComputerSerial", "STORED-SERIAL");
            config.SetKeyValue("ComputerSerialOverride", "SUPPORT-SERIAL");

            Assert.Equal("SUPPORT-SERIAL", container.Resolve<Locker>().SerialNumberV6);
        }
    }
}
