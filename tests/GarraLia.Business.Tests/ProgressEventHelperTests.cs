using System.Collections.Generic;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using Xunit;

namespace GarraLia.Business.Tests
{
    public class ProgressEventHelperTests
    {
        /// <summary>
        /// A failed update during a synchronisation raises the cancel update; the events that
        /// follow still carry the synchronisation as their operation.
        /// </summary>
        [Fact]
        public void A_cancelled_update_keeps_the_operation_of_the_synchronisation()
        {
            var events = new List<OperationType>();
            var helper = new ProgressEventHelper((object)null, OperationType.Synchronization, e => events.Add(((ProgressTransferArgs)e).Operation));

            helper.RaiseCancelUpdate();
            helper.RaiseTransferEnded();

            Assert.Equal(new[] { OperationType.Sync, OperationType.Sync }, events.ToArray());
        }
    }
}
