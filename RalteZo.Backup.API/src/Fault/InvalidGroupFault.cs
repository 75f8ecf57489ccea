using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// The specified group is not valid.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class InvalidGroupFault : BaseFault
    {
    }
}
