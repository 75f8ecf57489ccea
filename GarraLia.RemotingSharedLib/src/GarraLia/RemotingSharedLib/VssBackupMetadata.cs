using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// VSS data kept with a backup for the restore: under Guid.Empty the backup components
    /// document, under a writer's id that writer's parameters.
    /// </summary>
    [Serializable]
    public class VssBackupMetadata
    {
        public VssBackupMetadata(Guid id, string parameters)
        {
            Id = id;
            Parameters = parameters;
        }

        public Guid Id { get; private set; }

        public string Parameters { get; private set; }
    }
}
