using System;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.SystemIO;
using Moq;
using Unity;
using Xunit;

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
    }
}
