using System;
using NLog;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.DTO;
using Unity;
namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// The client implement synchronization communication provider interface.
    /// It will call the web client function to comunicate to the server.
    /// </summary>
    public class SyncCommProvider : BackupCommProvider, ISyncCommProvider
    {
        /// <summary>
        /// Generates an SyncCommProvider object
        /// </summary>
        /// <param name="protocolProvider">Http protocol provider.</param>
        /// <param name="saveSet">SaveSet object.</param>
        /// <param name="container">Container.</param>
        /// <param name="schedule">Schedule object.</param>
        /// <returns> SyncCommProvider object.</returns>
        public SyncCommProvider(IHttpProtocolProvider protocolProvider, ISaveSet saveSet, IUnityContainer container, ScheduleInfo schedule)
            : base(protocolProvider, saveSet, container, schedule)
        {
            // This replaces the logger set by the base constructor, so entries are logged under
            // this class.
            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Gets a disconnected synchroniser.
        /// </summary>
        /// <param name="databaseFolderPath">Path to the folder containing the database.</param>
        /// <returns>Synchroniser for disconnected location.</returns>
        public IDisconnectedSynchroniser GetDisconnectedSynchroniser(string databaseFolderPath)
        {
            // Callers must handle null, which is returned whenever the saveset is not
            // disconnectable.
            if (!SaveSet.IsDisconnectable)
            {
                return null;
            }

            // Passing this makes the synchroniser report through this provider, with the same
            // saveset id and UUID.
            return new DisconnectedSynchroniserProvider(this, SaveSet.SaveSetElement, MainContainer, SaveSet.DisconnectedStoragePath, databaseFolderPath);
        }

        /// <summary>
        /// Gets the hash of the last snapshot of a task from the server.
        /// </summary>
        /// <param name="taskId">The id of the task</param>
        /// <returns>Hash string of the last task snapshot</returns>
        public string GetLastTaskSnapshotHash(Guid taskId)
        {
            // Unlike the inherited GetLastSnapshotHash, the task id is explicit, so any task of
            // this saveset can be queried.
            return ProtocolProvider.GetLastTaskSnapshotHash(SavesetId, taskId);
        }
    }
}
