using System.IO;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.ServiceCommon.Business.Preferences;
using Unity;
using Xunit;

namespace GarraLia.ProcessToolbox.Tests
{
    public class CheckRansomwareTests
    {
        /// <summary>
        /// The pre-check refuses the backup when the bait file in common application data is
        /// missing or is not the original one.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("not the bait")]
        public void BackupIsRefusedWithoutTheIntactBaitFile(string baitContent)
        {
            var container = Pipeline.Container(out var fileSystem);
            container.Fake<IPreferencesManager>();
            var commonData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(commonData);
            if (baitContent != null)
                File.WriteAllText(Path.Combine(commonData, "Honeypot.pdf"), baitContent);
            fileSystem.Setup(f => f.CommonApplicationData).Returns(commonData);

            using (var builder = container.Resolve<ProcessBuilder>())
                Assert.Throws<RansomwareException>(() => builder.Run<CheckRansomware>());
        }
    }
}
