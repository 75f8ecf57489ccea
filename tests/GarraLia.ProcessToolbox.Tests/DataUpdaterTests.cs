using System.Data;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using Moq;
using Unity;
using Xunit;

namespace GarraLia.ProcessToolbox.Tests
{
    /// <summary>Sends the items it is built with, as the scanner does.</summary>
    public class ItemProducer : IItemProducer
    {
        public static IWorkItem[] ToSend = new IWorkItem[0];
        private readonly IItemSink<IWorkItem> _sink;
        public ItemProducer(IItemSink<IWorkItem> sink) { _sink = sink; }
        public void Start() { foreach (var item in ToSend) _sink.Process(item); }
        public void Cancel() { }
    }

    public class DataUpdaterTests
    {
        private static Mock<IServiceItemsRepository> Run(IUnityContainer container, params IWorkItem[] items)
        {
            var repository = container.Fake<IServiceItemsRepository>();
            using (var builder = container.Resolve<ProcessBuilder>())
            {
                var input = builder.AddConsumer<DataUpdater, IWorkItem>("DataUpdater");
                ItemProducer.ToSend = items;
                builder.RunProducer<ItemProducer>(input);
                builder.Wait(input);
            }
            return repository;
        }

        [Fact]
        public void ProducedItemsAreWrittenToTheCatalogAndMarkedProcessed()
        {
            var container = Pipeline.Container(out _);
            var saved = new Mock<IFileInfo>().Object;
            var repository = Run(container,
                new FileWorkItem(saved) { ItemId = 1, State = FileState.SavedToCatalog },
                new FileWorkItem { ItemId = 2, State = FileState.BackupValidated },
                new DirectoryWorkItem { ItemId = 3, State = FileState.None });

            repository.Verify(r => r.UpdateFileInfo(1, FileState.SavedToCatalog, It.IsAny<System.DateTime>(), saved, It.IsAny<IDbTransaction>()));
            repository.Verify(r => r.UpdateFileState(2, FileState.BackupValidated, true, It.IsAny<IDbTransaction>()));
            repository.Verify(r => r.UpdateFolderState(3, FileState.None, It.IsAny<IDbTransaction>()));
            repository.Verify(r => r.CloseSession());
        }

        [Theory]
        [InlineData(true, ReportResult.BackupItemsWarning)]
        [InlineData(false, ReportResult.None)]
        public void AccessDeniedFileWarnsOnlyWhenSuchFilesAreSaved(bool saveAccessDenied, ReportResult expected)
        {
            var container = Pipeline.Container(out _);
            container.Resolve<BackupParameters>().SaveAccessDeniedFiles = saveAccessDenied;
            var report = container.Resolve<ReportInfo>();
            report.ReportOperationType = ReportOperationType.Backup;
            report.Result = ReportResult.None;

            Run(container, new FileWorkItem { ItemId = 4, State = FileState.AccessDenied });

            Assert.Equal(expected, report.Result);
        }
    }
}
