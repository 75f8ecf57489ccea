using System;
using System.Collections.Generic;
using System.IO;
using Castle.DynamicProxy;
using GarraLia.IOSystem.FileSystem;
using GarraLia.IOSystem.Impersonation;
using GarraLia.IOSystem.Services;
using GarraLia.IOSystem.ShadowCopy;
using GarraLia.RemotingSharedLib;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;
using Unity.Lifetime;

namespace GarraLia.Business.Tests
{
    /// <summary>Interface stand-ins: a named member returns what the test gives, others a default.</summary>
    public class Fake : IInterceptor
    {
        private readonly Dictionary<string, Func<object[], object>> _members;
        private Fake(Dictionary<string, Func<object[], object>> members) => _members = members;

        public static T Of<T>(Dictionary<string, Func<object[], object>> members = null) where T : class =>
            new ProxyGenerator().CreateInterfaceProxyWithoutTarget<T>(new Fake(members ?? new Dictionary<string, Func<object[], object>>()));

        public void Intercept(IInvocation invocation)
        {
            var type = invocation.Method.ReturnType;
            if (_members.TryGetValue(invocation.Method.Name, out var member))
                invocation.ReturnValue = member(invocation.Arguments);
            else if (type.IsValueType && type != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(type);
        }
    }

    /// <summary>The local configuration (the registry in the service) kept in memory.</summary>
    public class MemoryLocalConfig : ILocalConfig
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        public Dictionary<string, object> GetAllValues() => new Dictionary<string, object>(Values);
        public T GetKeyValue<T>(string keyName, T defaultValue) => Values.TryGetValue(keyName, out var v) ? (T)v : defaultValue;
        public void SetKeyValue<T>(string keyName, T value) => Values[keyName] = value;
        public void DeleteValue(string keyName) => Values.Remove(keyName);
        public void Flush() { }
        public bool IsBMRRestoreFlag() => false;
        public void ResetBMRRestoreFlag() { }
        public T GetSavedCache<T>(string keyName) => _cache.TryGetValue(keyName, out var v) ? (T)v : default(T);
        public void ResetCache() => _cache.Clear();
        public void SaveToCache<T>(string keyName, T value) => _cache[keyName] = value;
    }

    /// <summary>
    /// The platform part of the service's container, registered as the service start does, over a
    /// data folder of the test and a local configuration in memory.
    /// </summary>
    public static class Wiring
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "garralia-business-tests-" + Guid.NewGuid().ToString("N"));

        static Wiring()
        {
            Directory.CreateDirectory(DataFolder);
            SpecialFolder.CommonApplicationData = DataFolder;
        }

        public static UnityContainer Container(MemoryLocalConfig localConfig = null)
        {
            var container = new UnityContainer();
            container.RegisterInstance<ILocalConfig>(localConfig ?? new MemoryLocalConfig());
            container.RegisterType<IVssHelper, VssHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IImpersonation, WindowsImpersonation>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFileSystem, FileSystemService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICryptoManager, CryptoManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IOSHelper, OSHelperWin>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServicePlatformFactory, ServicePlatformFactory>(new ContainerControlledLifetimeManager());
            return container;
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(DataFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
