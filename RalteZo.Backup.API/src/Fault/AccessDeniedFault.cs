using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// Access denied.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class AccessDeniedFault : BaseFault
    {
    }
}
