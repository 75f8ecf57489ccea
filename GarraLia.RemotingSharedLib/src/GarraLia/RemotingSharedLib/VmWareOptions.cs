using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Custom restore parameters of a VMware restore: where, and under which name and uuid, the
    /// virtual machine is recreated.
    /// </summary>
    [Serializable]
    public class VmWareOptions
    {
        public string DatacenterMoRef { get; set; }

        public string DatastoreMoRef { get; set; }

        public string HostMoRef { get; set; }

        public string ResourcePoolMoRef { get; set; }

        public string MachineName { get; set; }

        public string MachineUuid { get; set; }
    }
}
