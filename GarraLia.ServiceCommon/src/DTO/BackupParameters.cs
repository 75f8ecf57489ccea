/*
 * Adds backup-only settings to the synchronization parameters: the communication transport,
 * storage overflow, and the scripts run before and after with their credential ids. It also holds
 * which file kinds to include and the local free space, which is null when unknown.
 */
using GarraLia.ServiceCommon.Protocols;
using System;

namespace GarraLia.ServiceCommon.DTO
{
    public class BackupParameters : SynchroParameters
    {
        /// <summary>
        /// The transport object used for backup communication travels with the parameters instead
        /// of being looked up separately.
        /// </summary>
        public IBackupCommProvider CommunicationTransport { get; set; }
        public short StorageOverflow { get; set; }
        public Guid CredentialScriptBefore { get; set; }
        public string ScriptBefore { get; set; }
        public Guid CredentialScriptAfter { get; set; }
        public string ScriptAfter { get; set; }
        public bool SaveHiddenFiles { get; set; }
        public bool SaveSystemFiles { get; set; }
        public bool SavePathTooLongFiles { get; set; }
        public bool SaveAccessDeniedFiles { get; set; }
        public bool SaveOpenFiles { get; set; }
        public bool SavePermissions { get; set; }
        public bool IsFirstScheduleBackup { get; set; }
        /// <summary>
        /// Quantity of disk space available.
        /// </summary>
        public long? LocalFreeSpaceRemaining { get; set; }
    }
}
