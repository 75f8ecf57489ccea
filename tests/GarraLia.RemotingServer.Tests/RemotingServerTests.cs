using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using Castle.DynamicProxy;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using Xunit;

namespace GarraLia.RemotingServer.Tests
{
    public class RemotingServerTests
    {
        /// <summary>Interface stand-ins: Poll answers true, interfaces give stand-ins, others a default.</summary>
        private class Fake : IInterceptor
        {
            public static T Of<T>() where T : class => (T)Of(typeof(T));
            private static object Of(Type type) => new ProxyGenerator().CreateInterfaceProxyWithoutTarget(type, new Fake());

            public void Intercept(IInvocation invocation)
            {
                var type = invocation.Method.ReturnType;
                if (invocation.Method.Name == "Poll")
                    invocation.ReturnValue = true;
                else if (type.IsInterface)
                    invocation.ReturnValue = Of(type);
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
    }
}
