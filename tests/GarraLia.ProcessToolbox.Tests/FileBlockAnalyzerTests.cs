using System.IO;
using System.Linq;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using Moq;
using Unity;
using Xunit;

namespace GarraLia.ProcessToolbox.Tests
{
    public class FileBlockAnalyzerTests
    {
        /// <summary>
        /// Runs a file through the analyzer stage of the backup pipeline (block length 4) and
        /// returns what reached the sender: new blocks, then the file item with its hash file.
        /// </summary>
        private static IWorkItem[] Analyze(byte[] content)
        {
            var container = Pipeline.Container(out var fileSystem);
            container.RegisterInstance(new ScanParametersBackup { Selection = new ISelectionItem[0] });
            container.Fake<IPreferencesManager>();
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, content);
            var info = new Mock<IFileInfo>();
            info.SetupProperty(f => f.Hash);
            info.Setup(f => f.FullName).Returns(path);
            container.Fake<IServiceItemsRepository>().Setup(r => r.GetFileById(7)).Returns(info.Object);
            fileSystem.Setup(f => f.GetFileInfo(true, path)).Returns(info.Object);
            container.RegisterInstance("BlockRepository Instance", new Mock<IHashRepository>().Object);

            var sender = new Collector();
            using (var builder = container.Resolve<ProcessBuilder>())
            {
                var input = builder.AddConsumer<FileBlockAnalyzer, IWorkItem>("FileBlockAnalyzer", null, sender, new Collector());
                input.Process(new FileWorkItem { ItemId = 7 });
                builder.Wait(input);
            }
            return sender.Items.ToArray();
        }

        [Fact]
        public void FileIsSplitIntoHashedBlocksAndAHashFile()
        {
            var content = Enumerable.Range(0, 10).Select(i => (byte)i).ToArray();

            var sent = Analyze(content);

            var blocks = sent.OfType<BlockWorkItem>().Select(b => b.Data).ToArray();
            Assert.Equal(new[] { 4, 4, 2 }, blocks.Select(b => b.OriginalSize));
            Assert.Equal(Pipeline.Md5(content, 8, 2), blocks[2].Hash);
            var file = (FileWorkItem)sent.Last();
            Assert.Equal(blocks.SelectMany(b => b.Hash), File.ReadAllBytes(file.HashFilePath));
            Assert.Equal(Pipeline.Md5(content, 0, 10), file.FileInfo.Hash);
        }

        [Fact]
        public void ChangedByteChangesOnlyItsBlock()
        {
            var content = Enumerable.Range(0, 12).Select(i => (byte)i).ToArray();
            var first = Analyze(content).OfType<BlockWorkItem>().Select(b => b.Data.Hash).ToArray();
            content[5] ^= 0xFF;
            var second = Analyze(content).OfType<BlockWorkItem>().Select(b => b.Data.Hash).ToArray();

            Assert.Equal(new[] { true, false, true }, first.Zip(second, (a, b) => a.SequenceEqual(b)));
        }
    }
}
