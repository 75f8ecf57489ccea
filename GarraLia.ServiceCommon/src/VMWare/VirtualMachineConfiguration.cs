namespace GarraLia.ServiceCommon.VMWare
{
	/// <summary>
	/// Where a backed-up virtual machine is registered, read from the JSON kept with its group
	/// (IVmHost.GetVirtualMachineConfigAsJsonFormat) and redirected by the restore options.
	/// </summary>
	public class VirtualMachineConfiguration
	{
		public string MachineName { get; set; }
		public string MachineUuid { get; set; }
		public string DatacenterMoRef { get; set; }
		public string DatastoreMoRef { get; set; }
		public string HostMoRef { get; set; }
		public string ResourcePoolMoRef { get; set; }
	}
}
