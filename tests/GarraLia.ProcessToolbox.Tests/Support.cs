using System.Collections.Concurrent;
using System.IO;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.VDS;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Moq;
using NLog;
using Unity;

namespace GarraLia.ProcessToolbox.Tests
{
    /// <summary>A pipeline stage's output: records every item it is given.</summary>
    public class Collector : IItemSink<IWorkItem>
    {
        public ConcurrentQueue<IWorkItem> Items { get; } = new ConcurrentQueue<IWorkItem>();
        public void Process(IWorkItem item) => Items.Enqueue(item);
        public void Abort(IWorkItem item) { }
        public void Init() { }
        public void End() { }
    }

    /// <summary>
    /// The container a backup run builds: outside services are loose mocks, the file system reads
    /// real files.
    /// </summary>
    public static class Pipeline
    {
        public static Mock<T> Fake<T>(this IUnityContainer container) where T : class
        {
            var mock = new Mock<T> { DefaultValue = DefaultValue.Mock };
            container.RegisterInstance(mock.Object);
            return mock;
        }

        public static IUnityContainer Container(out Mock<IFileSystem> fileSystem)
        {
            var container = new UnityContainer();
            container.RegisterInstance<ILogger>(LogManager.CreateNullLogger());
            fileSystem = container.Fake<IFileSystem>();
            fileSystem.Setup(f => f.Path.Combine(It.IsAny<string>(), It.IsAny<string>())).Returns<string, string>(Path.Combine);
            fileSystem.Setup(f => f.Path.GetTempFilename()).Returns(() => Path.GetTempFileName());
            fileSystem.Setup(f => f.File.Exists(It.IsAny<bool>(), It.IsAny<string>())).Returns<bool, string>((v, p) => File.Exists(p));
            fileSystem.Setup(f => f.File.OpenRead(It.IsAny<bool>(), It.IsAny<string>())).Returns<bool, string>((v, p) => File.OpenRead(p));
            fileSystem.Setup(f => f.File.Open(It.IsAny<string>(), It.IsAny<FileMode>(), It.IsAny<FileAccess>())).Returns<string, FileMode, FileAccess>((p, m, a) => File.Open(p, m, a));
            var crypto = container.Fake<ICryptoService>();
            crypto.Setup(c => c.Hash(It.IsAny<byte[]>(), It.IsAny<int>(), It.IsAny<int>())).Returns<byte[], int, int>((b, o, n) => Md5(b, o, n));
            crypto.Setup(c => c.Hash(It.IsAny<Stream>())).Returns<Stream>(s => System.Security.Cryptography.MD5.Create().ComputeHash(s));
            crypto.Setup(c => c.GetHashAlgorithm()).Returns(() => System.Security.Cryptography.MD5.Create());
            container.RegisterInstance(new BackupParameters());
            container.RegisterInstance<ReportInfo>(new BackupsInfo());
            container.RegisterInstance(new BackupConfig { BlockAlgorithm = BlockAlgorithm.Fixed, BlockLength = 4, MaxSequenceFiles = 100 });
            container.Fake<IProcessControl>();
            container.Fake<ICountingService>();
            container.Fake<IEnvironment>();
            container.Fake<IDiskService>();
            container.Fake<IVssHelper>();
            container.Fake<ICustomApplications>();
            container.Fake<IProgressEvent>();
            container.Fake<IGroupBrowserManager>();
            container.Fake<IUsnSelectionManager>();
            return container;
        }

        public static byte[] Md5(byte[] data, int offset, int count) =>
            System.Security.Cryptography.MD5.Create().ComputeHash(data, offset, count);
    }
}
