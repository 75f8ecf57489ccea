using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// THe specified group does not exist.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class GroupNotFoundFault : BaseFault
    {
    }
}
