using System;
using System.Collections.Generic;
using System.IO;
using Castle.DynamicProxy;
using CommonServiceLocator;
using GarraLia.IOSystem.FileSystem;
using GarraLia.IOSystem.Impersonation;
using GarraLia.IOSystem.Services;
using GarraLia.IOSystem.ShadowCopy;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;
using Unity.Lifetime;
using Unity.ServiceLocation;

namespace GarraLia.DataAccess.Tests
{
    /// <summary>
    /// The container as the service wires it for the data stores (file system, VSS, impersonation,
    /// platform from IOSystem), a temp folder, and the crypto service of a server configuration.
    /// </summary>
    public abstract class TestContainer : IDisposable
    {
        protected readonly string Dir;
        protected readonly UnityContainer Container = new UnityContainer();

        protected TestContainer()
        {
            Dir = Path.Combine(Path.GetTempPath(), "dataaccess-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Container.RegisterType<IVssHelper, VssHelper>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IImpersonation, WindowsImpersonation>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IFileSystem, FileSystemService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IOSHelper, OSHelperWin>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IServicePlatformFactory, ServicePlatformFactory>(new ContainerControlledLifetimeManager());
            var locator = new UnityServiceLocator(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        protected static ICryptoService Crypto() =>
            new CryptoService("account key", new BackupConfig
            {
                HashType = "MD5", CipherAlgo = "AES", CipherMode = "CBC", CipherPadding = "PKCS5Padding", CipherKeySize = 256
            });

        /// <summary>An interface whose members answer the given values by name, else defaults.</summary>
        protected static T Fake<T>(IDictionary<string, object> answers = null) where T : class =>
            new ProxyGenerator().CreateInterfaceProxyWithoutTarget<T>(new Answers(answers ?? new Dictionary<string, object>()));

        public virtual void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        private class Answers : IInterceptor
        {
            private readonly IDictionary<string, object> _answers;
            public Answers(IDictionary<string, object> answers) { _answers = answers; }

            public void Intercept(IInvocation invocation)
            {
                var type = invocation.Method.ReturnType;
                invocation.ReturnValue = _answers.TryGetValue(invocation.Method.Name, out var value) ? value
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
