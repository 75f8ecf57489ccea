using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// Unable to apply the specified encryption policy.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class EncryptionPolicyFault : BaseFault
    {
    }
}
