using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// Access denined due to a suspended account.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class SuspendedAccountFault : BaseFault
    {
    }
}
