/*
 * Adds synchronisation entry points to the local backup provider: a disconnected synchroniser for
 * save sets marked disconnectable, and a lookup of a task's last snapshot hash on the server. Its
 * Initialise only creates the folders and loads data.bin without calling the base Initialise
 * methods, so the local storage cleanup does not run through this class.
 */
using NLog;
using Unity;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;

namespace GarraLia.Communication.Protocols
{
    public class SyncLocalCommProvider : BackupLocalCommProvider, ISyncCommProvider
    {
        public SyncLocalCommProvider(IHttpProtocolProvider proxyProvider,
            ISaveSet saveSet,
            IUnityContainer container,
            string path,
            ScheduleInfo schedule)
            : base(proxyProvider, saveSet, container, path, schedule)
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        public IDisconnectedSynchroniser GetDisconnectedSynchroniser(string databaseFolderPath)
        {
            // Returns null for save sets that are not disconnectable, so callers must check the
            // result.
            if (!SaveSet.IsDisconnectable)
            {
                return null;
            }
            // The synchroniser receives this provider together with the save set's disconnected
            // storage path and the database folder.
            return new DisconnectedSynchroniserProvider(this, SaveSet.SaveSetElement, MainContainer, SaveSet.DisconnectedStoragePath, databaseFolderPath);
        }

        public string GetLastTaskSnapshotHash(System.Guid taskId)
        {
            return ProtocolProvider.GetLastTaskSnapshotHash(SavesetId, taskId);
        }

        /// <summary>
        /// Unlike the inherited versions, this skips the base Initialise methods and their cleanup,
        /// and performs only the folder creation and state load.
        /// </summary>
        public override void Initialise(RemotingSharedLib.IProcessControl processControl, GarraLia.ServiceCommon.Services.IProgressEvent progressHelper)
        {
            // create all functional dirs
            Filesystem.Directory.CreateDirectory(_path);
            Filesystem.Directory.CreateDirectory(SnapshotPath);
            Filesystem.Directory.CreateDirectory(BlockPath);
            Filesystem.Directory.CreateDirectory(SequencePath);

            LoadData();
        }
    }
}
