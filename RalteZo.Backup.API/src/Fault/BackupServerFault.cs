using System;
using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// Obsolete: Use only for backward compatibility
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class BackupServerFault : BaseFault
    {
    }
}
