using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Castle.DynamicProxy;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Utils;
using Xunit;

namespace GarraLia.RemotingClient.Tests
{
    public class RemotingClientTests
    {
        /// <summary>Answers every IRemotingServer call with its default value; Connect calls the client back.</summary>
        class ServerInterceptor : IInterceptor
        {
            public readonly List<string> Calls = new List<string>();

            public void Intercept(IInvocation invocation)
            {
                lock (Calls) Calls.Add(invocation.Method.Name);
                if (invocation.Method.Name == "Connect")
                    ((IRemotingClient)invocation.Arguments[0]).RaiseMessageEvent(new MessageEventArgs("title", "hello from server"));
            }
        }

        [Fact]
        public void Connect_ReachesServerAtInstancePortAndReceivesCallback()
        {
            GarroTiaInstance.RemotingPort = "GarraLiaClientTest_" + Guid.NewGuid().ToString("N");
            var serverChannel = new IpcChannel(new Hashtable { ["name"] = "testserver", ["portName"] = GarroTiaInstance.RemotingPort },
                null, new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full });
            ChannelServices.RegisterChannel(serverChannel, false);
            var interceptor = new ServerInterceptor();
            var server = (MarshalByRefObject)new ProxyGenerator().CreateClassProxy(typeof(MarshalByRefObject), new[] { typeof(IRemotingServer) }, interceptor);
            RemotingServices.Marshal(server, "GarroTia/GarroTiaServer");
            try
            {
                var client = new RemotingClient();
                MessageEventArgs received = null;
                client.onUIMessageEvent += e => received = e;

                client.Connect();

                Assert.Equal("hello from server", received?.Message);
                Assert.Equal(new[] { "Connect", "SetUserPaths", "GetRemotingSaveSetManager", "GetRemotingConfig" }, interceptor.Calls);
            }
            finally
            {
                RemotingServices.Disconnect(server);
                foreach (var channel in ChannelServices.RegisteredChannels)
                    ChannelServices.UnregisterChannel(channel);
            }
        }
    }
}
