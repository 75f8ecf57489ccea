using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// Invalid credentials supplied.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class InvalidCredentialFault : BaseFault
    {
    }
}
