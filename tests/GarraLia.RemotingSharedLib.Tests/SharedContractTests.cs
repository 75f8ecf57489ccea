using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xunit;

namespace GarraLia.RemotingSharedLib.Tests
{
    public class SharedContractTests
    {
        /// <summary>
        /// A client object that cannot be serialized, as the service's own clients are.
        /// </summary>
        private class LocalClient : IMessage
        {
            public void RaiseMessageEvent(MessageEventArgs e) { }
            public void RaiseBackupProgress(ProgressEventArgs e) { }
            public void RaiseRestoreProgress(ProgressEventArgs e) { }
            public void RaiseSynchroProgress(ProgressEventArgs e) { }
            public void RaiseUpdateProgress(ProgressEventArgs e) { }
            public void RaiseCountBackupSelectionProgress(ProgressEventArgs e) { }
            public void RaiseEventAdded(System.EventArgs e) { }
            public void RaiseOnNetworkShareCredentialsNeeded(ref NetworkShareCredentialsNeededEventArgs e) { }
            public void RaiseOnUserValidationNeeded(ref UserValidationNeededEventArgs e) { }
            public void RaiseCSUpdated(CSUpdatedEventArgs e) { }
            public void RaiseCSSynchroConnected(CSSynchroConnectedArgs e) { }
            public void RaiseOnFileChanged(FileChangedEventArgs e) { }
            public void RaiseDisconnected() { }
        }

        /// <summary>
        /// What remoting does to an argument on its way to the other process.
        /// </summary>
        private static T ThroughRemoting<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void VMwareVirtualPathGivesBackApplicationAndMachine()
        {
            var path = CustomApplicationPathHelper.CreateVMwareVirtualPath("vcenter-1", "564d-88aa");

            Assert.Equal("vcenter-1", CustomApplicationPathHelper.GetCustomApplicationId(path));
            Assert.Equal("564d-88aa", CustomApplicationPathHelper.GetVMwareVmUuid(path));
            Assert.Null(CustomApplicationPathHelper.GetVMwareVmUuid(@"Custom Applications\vcenter-1"));
        }

        [Fact]
        public void ApplicationsGiveTheirParametersUnderEveryNameTheirTypeIsReadUnder()
        {
            // The remote SQL server screen creates its application as Custom.
            var sql = new CustomApplication(GroupApplicationType.Custom, new RemoteSqlServerItem { InstanceName = "SQLEXPRESS" });

            Assert.Equal("SQLEXPRESS", sql.GetParameters<RemoteSqlServerItem>().InstanceName);
            Assert.Equal(GroupApplicationType.OracleRman, sql.Type);
            Assert.All(new[] { GroupApplicationType.Hypervisor, GroupApplicationType.VMWareVM, GroupApplicationType.VMware },
                name => Assert.Equal(GroupApplicationType.VMwareHypervisor, name));
        }

        [Fact]
        public void RestoreOptionsKeepTheirCustomParametersThroughRemoting()
        {
            var options = new RestoreOptions
            {
                RestoreRule = RestoreRule.NeverReplace,
                SnapshotId = 12,
                Selection = new List<ISelectionItem> { new SelectionItem(@"C:\Data", FileAttributeType.Folder) }
            };
            options.SetCustomParameters(new GranularOptions { GranularGroupId = 42 });

            var received = ThroughRemoting(options);

            Assert.Equal(42, received.GetCustomParameters<GranularOptions>().GranularGroupId);
            Assert.Null(received.GetCustomParameters<VmWareOptions>());
            Assert.Equal(@"C:\Data", received.Selection[0].ItemPath);
        }

        [Fact]
        public void ScanProgressCrossesRemotingWithoutItsClient()
        {
            var args = new ProgressDirectoryScanArgs(@"C:\Data", 541, 2048)
            {
                SourceID = "screen-1",
                ContinueRunning = false,
                Client = new LocalClient()
            };

            var received = ThroughRemoting(args);

            Assert.Null(received.Client);
            Assert.Equal(new object[] { @"C:\Data", "screen-1", 541, 2048L, false },
                new object[] { received.Name, received.SourceID, received.FilesCount, received.FilesSize, received.ContinueRunning });
        }

        [Fact]
        public void ServiceFailuresReachTheClientAsThemselves()
        {
            var proxy = ThroughRemoting(new InvalidProxyCredentialsException());
            var config = ThroughRemoting(new ConfigurationException("No save set configuration"));

            Assert.Equal("Proxy: invalid username or password", proxy.Message);
            Assert.Equal("No save set configuration", config.Message);
        }

        [Fact]
        public void UserValidationAnswerIsCopiedBackButNotTheAction()
        {
            var asked = new UserValidationNeededEventArgs(ActionToValidate.BackupAfterConnectionLost, false);
            var answer = asked.Copy();
            answer.ActionAllowed = true;
            answer.Handled = true;

            var other = new UserValidationNeededEventArgs(ActionToValidate.AcceptWarningOfflineBackup, false);
            answer.CopyTo(other);

            Assert.True(other.Handled && other.ActionAllowed);
            Assert.Equal(ActionToValidate.AcceptWarningOfflineBackup, other.ActionToValidate);
            Assert.False(asked.Handled);
        }

        /// <summary>
        /// The enums the service writes to the server by name go out, for each value, under the
        /// wire name of the member first declared with it, whatever later names share the value.
        /// </summary>
        [Theory]
        [InlineData(typeof(SaveSetType))]
        [InlineData(typeof(SaveSetStorageType))]
        [InlineData(typeof(ReportType))]
        [InlineData(typeof(ReportMethod))]
        [InlineData(typeof(TaskFrequency))]
        [InlineData(typeof(SoftwareInstallMethod))]
        [InlineData(typeof(SendReportType))]
        [InlineData(typeof(EncryptionMode))]
        public void EnumsSentByNameKeepTheirWireNames(Type enumType)
        {
            foreach (var first in enumType.GetFields(BindingFlags.Public | BindingFlags.Static).GroupBy(f => f.GetValue(null)).Select(g => g.First()))
            {
                var wireName = first.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? first.Name;
                Assert.Equal("\"" + wireName + "\"", JsonConvert.SerializeObject(first.GetValue(null), new StringEnumConverter()));
            }
        }
    }
}
