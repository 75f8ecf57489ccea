using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using Castle.DynamicProxy;
using GarraLia.Business;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using Unity;
using Xunit;

namespace GarraLia.RemotingServer.Tests
{
    public class RemotingServerTests
    {
        /// <summary>
        /// Interface stand-ins: a member named in the answers gives its answer, Poll answers true,
        /// interfaces give stand-ins (with the same answers), others a default.
        /// </summary>
        private class Fake : IInterceptor
        {
            private readonly IDictionary<string, Func<object[], object>> _answers;
            private Fake(IDictionary<string, Func<object[], object>> answers) { _answers = answers; }

            public static T Of<T>(IDictionary<string, Func<object[], object>> answers = null) where T : class =>
                (T)Of(typeof(T), answers ?? new Dictionary<string, Func<object[], object>>());
            private static object Of(Type type, IDictionary<string, Func<object[], object>> answers) =>
                new ProxyGenerator().CreateInterfaceProxyWithoutTarget(type, new Fake(answers));

            public void Intercept(IInvocation invocation)
            {
                var type = invocation.Method.ReturnType;
                if (_answers.TryGetValue(invocation.Method.Name, out var answer))
                    invocation.ReturnValue = answer(invocation.Arguments);
                else if (invocation.Method.Name == "Poll")
                    invocation.ReturnValue = true;
                else if (type.IsInterface)
                    invocation.ReturnValue = Of(type, _answers);
                else if (type.IsValueType && type != typeof(void))
                    invocation.ReturnValue = Activator.CreateInstance(type);
            }
        }

        /// <summary>
        /// The remoting start as the service runs it: the IPC channel at the instance's port, with
        /// the interceptor sink behind the formatter, and the server marshaled from the remoting
        /// configuration; a client call through the channel reaches the server and its answer comes
        /// back (the API stays closed while UseAPI is off).
        /// </summary>
        [Fact]
        public void A_call_through_the_ipc_channel_passes_the_interceptor_and_reaches_the_server()
        {
            GarroTiaInstance.RemotingPort = "GarraLiaServerTest_" + Guid.NewGuid().ToString("N");
            var configFile = Path.Combine(Path.GetTempPath(), GarroTiaInstance.RemotingPort + ".config");
            File.WriteAllText(configFile,
                "<configuration><system.runtime.remoting><application><service>" +
                "<wellknown mode=\"Singleton\" type=\"GarraLia.RemotingServer.RemotingServer, GarraLia.RemotingServer\" objectUri=\"GarroTia/GarroTiaServer\" />" +
                "</service></application></system.runtime.remoting></configuration>");
            var server = new RemotingServer { Service = Fake.Of<IService>(), PreferenceManager = Fake.Of<IPreferencesManager>() };
            try
            {
                server.InitializeRemoting(configFile, false);

                var client = (IRemotingServer)Activator.GetObject(typeof(IRemotingServer), $"ipc://{GarroTiaInstance.RemotingPort}/GarroTia/GarroTiaServer");

                Assert.True(client.Poll());
            }
            finally
            {
                RemotingServices.Disconnect(server);
                foreach (var channel in ChannelServices.RegisteredChannels)
                    ChannelServices.UnregisterChannel(channel);
                File.Delete(configFile);
            }
        }

        /// <summary>
        /// The offline restore's watch: SetDriveWatchers adds the registry's RODirectory to the
        /// device watcher started with the service; a file written in that folder reaches the
        /// message service's file-changed event, with the folder and the offline label.
        /// </summary>
        [Fact]
        public void A_file_written_in_the_RODirectory_reaches_the_file_changed_event()
        {
            var roDirectory = Path.Combine(Path.GetTempPath(), "GarraLiaRODirectory_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(roDirectory);
            var answers = new Dictionary<string, Func<object[], object>>
            {
                ["GetKeyValue"] = a => (string)a[0] == "RODirectory" ? roDirectory : a[1],
                ["get_TempFolder"] = a => roDirectory + "-temp",
            };
            var changes = new BlockingCollection<FileChangedEventArgs>();
            var messages = new MessageService();
            messages.RegisterClient(Fake.Of<IMessage>(new Dictionary<string, Func<object[], object>>
            {
                ["RaiseOnFileChanged"] = a => { changes.Add((FileChangedEventArgs)a[0]); return null; },
            }));
            var container = new UnityContainer();
            container.RegisterInstance(messages);
            container.RegisterInstance(Fake.Of<IServicePlatformFactory>(answers));
            var server = new RemotingServer { Container = container, PreferenceManager = Fake.Of<IPreferencesManager>(answers) };
            try
            {
                server.StartWatchDevices("GarraLia Service", IntPtr.Zero, () => { });
                server.SetDriveWatchers();

                File.WriteAllText(Path.Combine(roDirectory, "offline.txt"), "offline");

                Assert.True(changes.TryTake(out var change, TimeSpan.FromSeconds(10)));
                Assert.Equal(roDirectory, change.Path);
                Assert.Equal("6036A6EF-B49B-403c-8124-D8FC070E", change.VolumeLabel);
                // Mono raises the watcher's events asynchronously: Created and Changed come in either order.
                Assert.Contains(change.ChangeType, new[] { WatcherChangeTypes.Created, WatcherChangeTypes.Changed });
            }
            finally
            {
                server.Dispose();
                Directory.Delete(roDirectory, true);
            }
        }
    }
}
