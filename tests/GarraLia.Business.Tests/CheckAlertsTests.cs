using System;
using System.Collections.Generic;
using GarraLia.Logger;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using Unity;
using Xunit;

namespace GarraLia.Business.Tests
{
    public class CheckAlertsTests
    {
        /// <summary>
        /// After a backup the alerts that fire go to the server in one message: files gone and
        /// storage lost past their thresholds, and folders of the selection found empty. When
        /// none fires, nothing is sent.
        /// </summary>
        [Theory]
        [InlineData(30, 20, true)]
        [InlineData(50, 30, false)]
        public void The_alerts_that_fire_are_sent_together(double retentionPercent, double storagePercent, bool fires)
        {
            var container = Wiring.Container();
            container.AddNewExtension<LogCreation<NLog.ILogger, NLogFactory>>();
            container.RegisterInstance(Fake.Of<ISaveSetRepository>());
            var serverPref = new ServerApplicationPref
            {
                IsRetentionAlert = true, RetentionAlertPercentage = retentionPercent,
                IsStorageGainAlert = true, StorageGainAlertPercentage = storagePercent,
                IsEmptySelectionAlert = fires
            };
            container.RegisterInstance(Fake.Of<IPreferencesManager>(new Dictionary<string, Func<object[], object>>
            {
                ["get_ServerPref"] = a => serverPref
            }));
            var sent = new List<AlertInfo>();
            container.RegisterInstance(new BackupParameters
            {
                CommunicationTransport = Fake.Of<IBackupCommProvider>(new Dictionary<string, Func<object[], object>>
                {
                    ["SendAlerts"] = a => { sent.Add((AlertInfo)a[0]); return null; }
                })
            });
            // 1000 files and 10 GB before the backup, 700 files and 8 GB after it.
            container.RegisterInstance(typeof(ReportInfo), new BackupsInfo
            {
                UUID = "report-1", Result = ReportResult.BackupSuccessful, FilesScanned = 700,
                SnapshotFilesCount = 700, SnapshotFilesSize = 8L << 30
            });
            container.RegisterInstance(Fake.Of<IProgressEvent>());
            container.RegisterInstance(Fake.Of<ISaveSetPreferences>());
            container.RegisterInstance(Fake.Of<IHttpProtocolProvider>());
            var saveSet = new SaveSet(container, "Documents", 3);

            container.Resolve<ProcessBuilder>().Run<CheckAlerts>(saveSet, new List<string> { @"C:\Empty" }, 10L << 30, 1000L);

            if (!fires)
            {
                Assert.Empty(sent);
                return;
            }
            var alert = Assert.Single(sent);
            Assert.Equal("report-1", alert.ReportUniqueId);
            Assert.Equal(retentionPercent, alert.Retention.Percentage);
            Assert.Equal(storagePercent, alert.Storage.Percentage);
            Assert.Equal(new[] { @"C:\Empty" }, alert.EmptySelection.Directories);
            Assert.Null(alert.HardDiskProblem);
            Assert.Null(alert.Analyze);
        }
    }
}
