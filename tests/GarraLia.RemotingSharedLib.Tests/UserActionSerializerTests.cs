using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Linq;
using GarraLia.RemotingSharedLib.Business;
using Xunit;

namespace GarraLia.RemotingSharedLib.Tests
{
    public class UserActionSerializerTests
    {
        /// <summary>
        /// Stands for the remoting client: records the XML handed to AddUserAction.
        /// </summary>
        private class RecordingClient : RealProxy
        {
            public string Xml;

            public RecordingClient() : base(typeof(IRemotingClient))
            {
            }

            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == nameof(IRemotingClient.AddUserAction))
                    Xml = (string)call.InArgs[0];
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void AddUserActionSendsPropertiesAsXml()
        {
            var recorder = new RecordingClient();
            var client = (IRemotingClient)recorder.GetTransparentProxy();

            client.AddUserAction(UserActionType.RemoveSaveSet, new
            {
                Name = "Docs <1>",
                Count = 3,
                Missing = (string)null,
                Tags = new[] { "a", "b" },
                Empty = new int[0],
                Rule = Edition.Perso,
                Inner = new { When = new DateTime(2020, 1, 2, 3, 4, 5) }
            });

            var action = XElement.Parse(recorder.Xml);
            Assert.Equal("Action", action.Name.LocalName);
            Assert.Equal("RemoveSaveSet", (string)action.Attribute("Type"));
            Assert.Equal("Docs <1>", (string)action.Attribute("Name"));
            Assert.Equal("3", (string)action.Attribute("Count"));
            Assert.Equal("Perso", (string)action.Attribute("Rule"));
            Assert.Null(action.Attribute("Missing"));
            Assert.Null(action.Element("EmptyList"));
            Assert.Equal(new[] { "a", "b" }, action.Element("TagsList").Elements("TagsChild").Select(e => e.Value));
            Assert.Equal("2020-01-02 03:04:05Z", (string)action.Element("Inner").Attribute("When"));
        }

        [Fact]
        public void AddUserActionRecordsObjectsWithListsAndNullableValues()
        {
            var recorder = new RecordingClient();
            var client = (IRemotingClient)recorder.GetTransparentProxy();

            client.AddUserAction(UserActionType.RemoveSaveSet, new
            {
                Name = "Docs",
                Retention = (int?)7,
                Paths = new List<string> { @"C:\Data" }
            });

            var action = XElement.Parse(recorder.Xml);
            Assert.Equal("Docs", (string)action.Attribute("Name"));
            Assert.Equal("7", (string)action.Attribute("Retention"));
        }
    }
}
