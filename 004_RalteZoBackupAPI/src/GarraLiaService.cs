using System;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// RalteZo Backup: A tool designed to backup files on a network drive.
    /// </summary>
    [ServiceBehavior(Namespace = Namespaces.DataContract, InstanceContextMode = InstanceContextMode.Single)]
    public class GarraLiaService : IBackupService
    {
    }
}
