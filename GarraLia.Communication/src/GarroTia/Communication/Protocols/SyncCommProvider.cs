/*
 * Extends the backup provider with a disconnected synchroniser and a snapshot hash lookup for any
 * task id, reusing the base's saveset, protocol provider and container.
 */
using System;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using log4net;
using Microsoft.Practices.Unity;

namespace GarroTia.Communication.Protocols
{
    public class SyncCommProvider : BackupCommProvider, ISyncCommProvider
    {
        #region Constructor

        public SyncCommProvider(IHttpProtocolProvider protocolProvider, ISaveSetExt saveSet, IUnityContainer container, ScheduleInfo schedule)
            : base(protocolProvider, saveSet, container, schedule)
        {
            // Runs after the base constructor, so this name replaces the base logger.
            Logger = LogManager.GetLogger("SyncCommProvider");
        }

        #endregion Constructor

        #region ISyncCommProvider Membres

        public IDisconnectedSynchroniser GetDisconnectedSynchroniser()
        {
            // Non-disconnectable savesets yield null, so callers must check the result.
            if (!SaveSet.IsDisconnectable)
            {
                return null;
            }

            // A new synchroniser is built on every call, bound to this provider and the saveset's
            // element and storage path.
            return new DisconnectedSynchroniserProvider(this, SaveSet.SaveSetElement, MainContainer,
                                                        SaveSet.DisconnectedStoragePath);
        }

        public string GetLastTaskSnapshotHash(Guid taskId)
        {
            // Unlike the base GetLastSnapshotHash, the task id comes from the caller.
            return ProtocolProvider.GetLastTaskSnapshotHash(SavesetId, taskId);
        }

        #endregion ISyncCommProvider Membres
    }
}
