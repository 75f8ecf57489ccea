using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// The specified name already exists.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class DuplicateNameFault : BaseFault
    {
    }
}
