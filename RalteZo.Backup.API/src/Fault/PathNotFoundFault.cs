using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// The specified path does not exist.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class PathNotFoundFault : BaseFault
    {
    }
}
