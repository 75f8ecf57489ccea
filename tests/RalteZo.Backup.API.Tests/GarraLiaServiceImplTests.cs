using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using GarraLia.Business;
using GarraLia.Business.Logs;
using GarraLia.Communication.OAuth;
using GarraLia.ControlStation;
using GarraLia.IOSystem.FileSystem;
using GarraLia.IOSystem.GroupSystem;
using GarraLia.IOSystem.Impersonation;
using GarraLia.IOSystem.Services;
using GarraLia.IOSystem.ShadowCopy;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.OAuth;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.ControlStation;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Moq;
using RalteZo.Backup.API.Fault;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace RalteZo.Backup.API.Tests
{
    public class GarraLiaServiceImplTests
    {
        /// <summary>The local configuration (the registry in the service) kept in memory.</summary>
        private class MemoryLocalConfig : ILocalConfig
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public Dictionary<string, object> GetAllValues() => new Dictionary<string, object>(Values);
            public T GetKeyValue<T>(string keyName, T defaultValue) => Values.TryGetValue(keyName, out var v) ? (T)v : defaultValue;
            public void SetKeyValue<T>(string keyName, T value) => Values[keyName] = value;
            public void DeleteValue(string keyName) => Values.Remove(keyName);
            public void Flush() { }
            public bool IsBMRRestoreFlag() => false;
            public void ResetBMRRestoreFlag() { }
            public T GetSavedCache<T>(string keyName) => default(T);
            public void ResetCache() { }
            public void SaveToCache<T>(string keyName, T value) { }
        }

        /// <summary>
        /// The API as the service opens it: GarraLiaServiceImpl resolved from the service's
        /// container and hosted on 127.0.0.1. Its version answers without sign-in; an operation
        /// before Authenticate, and after an Authenticate the server did not accept, is refused
        /// with AccessDeniedFault.
        /// </summary>
        [Fact]
        public void The_hosted_api_answers_its_version_and_refuses_operations_before_sign_in()
        {
            SpecialFolder.CommonApplicationData = Path.Combine(Path.GetTempPath(), "garralia-api-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(SpecialFolder.CommonApplicationData);
            var localConfig = new MemoryLocalConfig();
            localConfig.Values["UserURI"] = "http://127.0.0.1:9/";
            var container = new UnityContainer();
            container.RegisterInstance<ILocalConfig>(localConfig);
            container.RegisterInstance<IEnvironment>(new EnvironmentService());
            container.RegisterType<IVssHelper, VssHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IImpersonation, WindowsImpersonation>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFileSystem, FileSystemService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICryptoManager, CryptoManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IOSHelper, OSHelperWin>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServicePlatformFactory, ServicePlatformFactory>(new ContainerControlledLifetimeManager());
            container.RegisterType<IGroupBrowserManager, GroupBrowserManager>();
            container.RegisterType<IOAuthProvider, OAuthServiceProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IControlStationManager, ControlStationManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceSaveSetManager, ServiceSaveSetManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceConfig, ServiceConfig>(new ContainerControlledLifetimeManager());
            container.RegisterType<UserCommandLogger>(new ContainerControlledLifetimeManager());
            new Service(container);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/api");
            listener.Stop();

            var host = new ServiceHost(container.Resolve<GarraLiaServiceImpl>());
            host.AddServiceEndpoint(typeof(IBackupService), new BasicHttpBinding(), address);
            var factory = new ChannelFactory<IBackupService>(new BasicHttpBinding(), new EndpointAddress(address));
            try
            {
                host.Open();
                var client = factory.CreateChannel();

                Assert.False(string.IsNullOrEmpty(client.GetAPIVersion()));
                Assert.Throws<FaultException<AccessDeniedFault>>(() => client.GetSaveSets());
                Assert.ThrowsAny<FaultException>(() => client.Authenticate("workspace", "login", "password"));
                Assert.Throws<FaultException<AccessDeniedFault>>(() => client.GetSaveSets());
            }
            finally
            {
                factory.Abort();
                host.Abort();
                container.Resolve<IJobScheduler>().Stop();
            }
        }

        /// <summary>
        /// A backup asked for through the API that has already ended when the API looks (nothing
        /// queued or running, the save set not backing up): the call returns instead of waiting
        /// for a backup that is never seen running.
        /// </summary>
        [Fact]
        public void Backup_returns_when_the_backup_ended_before_it_was_seen_running()
        {
            var saveSet = new Mock<IServiceSaveSet>();
            var manager = new Mock<IServiceSaveSetManager>();
            manager.Setup(m => m.GetSaveSet(1)).Returns(saveSet.Object);
            var api = new GarraLiaServiceImpl
            {
                ServiceConfig = new Mock<IServiceConfig>().Object,
                AppPreferences = new Mock<IPreferencesManager> { DefaultValue = DefaultValue.Mock }.Object,
                OAuthProvider = new Mock<IOAuthProvider>().Object,
                ServiceSaveSetManager = manager.Object
            };
            api.Authenticate("workspace", "login", "password");

            Assert.True(Task.Run(() => api.Backup(1)).Wait(TimeSpan.FromSeconds(30)));
            saveSet.Verify(s => s.Backup(It.IsAny<Guid>()));
        }
    }
}
