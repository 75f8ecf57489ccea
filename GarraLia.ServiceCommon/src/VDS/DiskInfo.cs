namespace GarraLia.ServiceCommon.VDS
{
	using System;

	/// <summary>
	/// A physical disk as the disk service reports it and as the catalogue stores it.
	/// </summary>
	[Serializable]
	public class DiskInfo
	{
		public Guid Guid { get; set; }
		public string PhysicalName { get; set; }
		public string FriendlyName { get; set; }
		public ulong Size { get; set; }
		public PartitionStyle PartitionStyle { get; set; }
		public DiskFlag DiskFlag { get; set; }
		public Health Health { get; set; }
		public bool IsDynamic { get; set; }
		public Guid Signature { get; set; }

		/// <summary>
		/// Signature in text form, as the catalogue stores it; text that is no Guid reads as an
		/// empty signature.
		/// </summary>
		public string SignatureString
		{
			get => Signature.ToString();
			set => Signature = Guid.TryParse(value, out var signature) ? signature : Guid.Empty;
		}
	}
}
