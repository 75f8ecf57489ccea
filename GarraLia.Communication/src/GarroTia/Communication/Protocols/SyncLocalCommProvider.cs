/*
 * Local backup provider that also serves sync operations. It hands out a disconnected synchroniser
 * built on itself when the save set is disconnectable, and asks the server protocol provider for a
 * task's last snapshot hash. Construction keeps the inherited local snapshot check and only
 * changes the logger name.
 */
using System;
using GarroTia.RemotingSharedLib.Business;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;

namespace GarroTia.Communication.Protocols
{
    public class SyncLocalCommProvider : BackupLocalCommProvider, ISyncCommProvider
    {
        public SyncLocalCommProvider(IHttpProtocolProvider proxyProvider, ISaveSetExt saveSet, IUnityContainer container,
                                     string path, ScheduleInfo schedule)
            : base(proxyProvider, saveSet, container, path, schedule)
        {
            Logger = log4net.LogManager.GetLogger("SyncLocalCommProvider");
        }

        #region ISyncCommProvider

        public virtual IDisconnectedSynchroniser GetDisconnectedSynchroniser()
        {
            // Callers get null, not a synchroniser, for a save set that is not disconnectable.
            if(!SaveSet.IsDisconnectable)
                return null;

            return new DisconnectedSynchroniserProvider(this, SaveSet.SaveSetElement, MainContainer, SaveSet.DisconnectedStoragePath);
        }

        public string GetLastTaskSnapshotHash(Guid taskId)
        {
            return ProtocolProvider.GetLastTaskSnapshotHash(SavesetId, taskId);
        }

        #endregion
    }
}
