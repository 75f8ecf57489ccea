/*
 * Holds a save set's identity and storage settings as plain properties with no JSON mapping; every
 * property is virtual, so a subclass or runtime proxy can override each getter and setter.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business
{
    [Serializable]
    public class SaveSetInfo
    {
        #region Properties
        public virtual Int64 SaveSetID { get; set; }
        public virtual String ComputerID { get; set; }
        public virtual String SaveSetName { get; set; }
        public virtual Int32 SaveSetCounter { get; set; }
        public virtual String Version { get; set; }
        public virtual Boolean IsBackupOffline { get; set; }
        public virtual Int32 BackupOrder { get; set; }
        public virtual SaveSetStorageType StorageType { get; set; }
        public virtual String LocalStoragePath { get; set; }
        public virtual SaveSetType SaveSetType { get; set; }

        #endregion
    }
}
