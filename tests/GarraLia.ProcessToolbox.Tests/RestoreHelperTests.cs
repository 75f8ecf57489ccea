using System;
using System.Collections.Generic;
using System.IO;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.SystemIO;
using Moq;
using Unity;
using Xunit;
using OperatingSystem = GarraLia.ServiceCommon.Information.OperatingSystem;

namespace GarraLia.ProcessToolbox.Tests
{
    public class RestoreHelperTests
    {
        /// <summary>
        /// The replace modes the client and the API set decide whether an existing target is
        /// written over: only when older, always, or never. A missing target is always written.
        /// </summary>
        [Theory]
        [InlineData(RestoreRule.ReplaceLocalIfOlder, -1, true)]
        [InlineData(RestoreRule.ReplaceLocalIfOlder, 0, false)]
        [InlineData(RestoreRule.AlwaysReplace, 1, true)]
        [InlineData(RestoreRule.NeverReplace, -1, false)]
        public void AnExistingTargetIsWrittenAsTheReplaceModeSays(RestoreRule rule, int targetAgeSign, bool written)
        {
            var container = Pipeline.Container(out _);
            container.Fake<IOSHelper>();
            container.RegisterInstance(new RestoreParameters(new RestoreOptions { RestoreRule = rule }));
            var helper = container.Resolve<RestoreHelper>();
            var source = new DateTime(2026, 1, 1);
            var target = new Mock<IFileSystemInfo>();
            target.SetupGet(t => t.Exists).Returns(true);
            target.SetupGet(t => t.ModificationDate).Returns(source.AddDays(targetAgeSign));

            Assert.Equal(written, helper.CheckRestorationRule(target.Object, source));
            target.SetupGet(t => t.Exists).Returns(false);
            Assert.True(helper.CheckRestorationRule(target.Object, source));
        }

        /// <summary>
        /// A restore to a chosen folder rebuilds the source folder below that folder, never over
        /// the source itself: a drive's colon is dropped and a rooted rest is made relative.
        /// </summary>
        [Theory]
        [InlineData(OperatingSystem.Windows, null, @"C:\Data\", @"/restore/_C\Data\")]
        [InlineData(OperatingSystem.Linux, null, "/home/bob/docs/", "/restore/home/bob/docs/")]
        [InlineData(OperatingSystem.Linux, "/home/bob", "/home/bob/docs/", "/restore/bob/docs/")]
        public void AManualRestorePathLiesBelowTheChosenFolder(OperatingSystem os, string root, string folder, string expected)
        {
            var container = Pipeline.Container(out var fileSystem);
            container.Fake<IOSHelper>().SetupGet(o => o.OperationSystem).Returns(os);
            var options = new RestoreOptions { IsManualPath = true, Selection = new List<ISelectionItem>() };
            if (root != null)
                options.Selection.Add(new SelectionItem(root, FileAttributeType.Directory));
            container.RegisterInstance(new RestoreParameters(options) { RestorePath = "/restore" });
            fileSystem.Setup(f => f.Path.GetDirectoryName(folder + "a.txt")).Returns(folder);
            var file = new Mock<IFileSystemInfo>();
            file.SetupGet(f => f.FullName).Returns(folder + "a.txt");

            Assert.Equal(expected, container.Resolve<RestoreHelper>().GetRestorePath(file.Object));
        }

        /// <summary>
        /// A bare-metal restore of an image file over a longer older file leaves exactly the
        /// restored content.
        /// </summary>
        [Fact]
        public void AnImageRestoredOverALongerFileReplacesItWhole()
        {
            var container = Pipeline.Container(out _);
            var folder = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var target = System.IO.Path.Combine(folder, "disk.img");
            File.WriteAllText(target, "old content");
            container.RegisterInstance(new RestoreParameters(new RestoreOptions()) { VolumeMappingBMR = new Dictionary<string, string> { ["vol:"] = folder } });
            var block = new byte[] { 1, 2, 3, 4 };
            var image = new Mock<IFileInfo>();
            image.SetupGet(f => f.FullName).Returns("vol:/disk.img");
            image.SetupGet(f => f.Hash).Returns(Pipeline.Md5(block, 0, block.Length));
            var item = container.Resolve<RestoreItemBMR>();

            item.Initialise(new FileWorkItem(image.Object));
            item.AddBlock(new byte[0], block);
            item.Complete();

            Assert.Equal(block, File.ReadAllBytes(target));
            Directory.Delete(folder, true);
        }
    }
}
