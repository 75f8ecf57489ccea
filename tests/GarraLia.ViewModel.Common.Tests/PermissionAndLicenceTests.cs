using GarraLia.RemotingSharedLib;
using GarraLia.ViewModel.Common.AccountsModel;
using GarraLia.ViewModel.Common.FeaturePermission;
using Xunit;

namespace GarraLia.ViewModel.Common.Tests
{
    public class PermissionAndLicenceTests
    {
        [Theory]
        [InlineData(31, LicenceState.LICENCE_FINISHED)]
        [InlineData(30, LicenceState.LICENCE_ENDING)]
        [InlineData(1, LicenceState.LICENCE_ENDING)]
        [InlineData(0, LicenceState.LICENCE_FINISHED)]
        [InlineData(-31, LicenceState.LICENCE_FINISHED)]
        public void LicencePrompt_TellsEndingFromFinished(int daysLeft, LicenceState expected)
        {
            Assert.Equal(expected, new PromptLicenceViewModel(null, daysLeft).State);
        }

        [Fact]
        public void Permissions_FollowEditionPolicyAndRestrictedAccess()
        {
            var pro = new SoftwareConfig { IsProVersion = true };

            PermissionProvider.Init(pro, false);
            Assert.True(PermissionProvider.Has(PermissionFeature.ProStandalone));
            Assert.False(PermissionProvider.CanBackup);

            // Joining a backup policy swaps the edition bit.
            PermissionProvider.SetPolicy(pro, true);
            Assert.True(PermissionProvider.Has(PermissionFeature.ProWithPolicy));
            Assert.False(PermissionProvider.Has(PermissionFeature.Pro));

            PermissionProvider.SetRestrictedAccess(true, true, false);
            Assert.True(PermissionProvider.CanBackup);
            Assert.False(PermissionProvider.CanRestore);

            // Init replaces every flag, restricted-access rights included.
            PermissionProvider.Init(new SoftwareConfig(), false);
            Assert.True(PermissionProvider.Has(PermissionFeature.Basic));
            Assert.False(PermissionProvider.CanBackup);
        }
    }
}
