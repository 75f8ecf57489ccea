using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// The specified path is not valid.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class InvalidPathFault : BaseFault
    {
    }
}
