namespace GarraLia.ServiceCommon.VMWare
{
    /// <summary>
    /// Any VM object, such as VM, Host, Datacenters, etc
    /// </summary>
    public interface IVmObject
    {
        string Name { get; set; }
        /// <summary>
        /// MoRefValue and MoRefTyp together identify the object on the host.
        /// </summary>
        string MoRefValue { get; set; }
        string MoRefTyp { get; set; }
    }
}
