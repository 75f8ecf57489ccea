using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// The requested operation is not allowed in the current context.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class InvalidOperationFault : BaseFault
    {
    }
}
