namespace GarraLia.ServiceCommon.DTO
{
	/// <summary>
	/// Backup readiness of one Hyper-V virtual machine, reported through its VSS fields.
	/// </summary>
	public class HyperVStatus
	{
		/// <summary>
		/// Gets ou sets machine name of the computer. Example: Contabilite12R2
		/// </summary>
		public string MachineName { get; set; }

		/// <summary>
		/// Gets ou sets system name of the computer, possibly a fully qualified DNS name.
		/// </summary>
		public string SystemName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether VSS is enabled for the virtual machine.
		/// If VSS is disabled, the virtual machine does not support backup.
		/// </summary>
		public bool VssEnabled { get; set; }

		/// <summary>
		/// Gets or sets indicates the status of the virtual machine backup capability.
		/// </summary>
		public VssStatus VssStatus { get; set; }

		/// <summary>
		/// Gets or sets virtual machine backup capability status description.
		/// </summary>
		public string VssStatusDescription { get; set; }
	}
}
