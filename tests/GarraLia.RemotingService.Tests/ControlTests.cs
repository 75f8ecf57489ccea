using System.ServiceModel;
using RalteZo.Backup.API.Fault;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>
    /// Job 7, cancel, pause and continue act on the transfer in progress; resume looks for aborted
    /// backups. A backup here ends at the bait check within a moment, so there is neither a transfer
    /// to act on nor an aborted backup (a bait refusal is not one to resume).
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class ControlTests
    {
        private readonly ServiceFixture _service;

        public ControlTests(ServiceFixture service)
        {
            _service = service;
            _service.Ready();
        }

        [Fact]
        public void Cancel_pause_continue_and_resume_find_nothing_to_act_on_once_a_backup_has_ended()
        {
            var saveSet = _service.BackedUpSaveSet("Control ");
            var before = _service.Api.GetLastOperationInfo(saveSet.Id);

            _service.Api.PauseOperation();
            _service.Client.PauseServer();
            Assert.False(_service.Client.IsServerPaused);
            _service.Api.CancelOperation(saveSet.Id);
            _service.Api.ContinueOperation();
            _service.Client.ContinueServer();
            _service.Client.InitRemotingClient();
            ServiceFixture.AfterOneWayCall();

            Assert.False(_service.Client.CheckActiveOrPendingTransfer());
            var after = _service.Api.GetLastOperationInfo(saveSet.Id);
            Assert.Equal(before.ReportId, after.ReportId);
            Assert.Equal(before.Result, after.Result);
            Assert.Throws<FaultException<UnknownSaveSetFault>>(() => _service.Api.CancelOperation(-7));
        }
    }
}
