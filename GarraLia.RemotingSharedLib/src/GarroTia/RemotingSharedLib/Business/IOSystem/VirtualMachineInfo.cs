using System;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    /// <summary>
    /// Virtual machine information class
    /// </summary>
    [Serializable]
    public class VirtualMachineInfo
    {
        /// <summary>
        /// Name of the virtual machine
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// VMWare id if it's a vmware virtual machine or Hyper V id for Windows.
        /// </summary>
        public long Id { get; set; }
    }
}
