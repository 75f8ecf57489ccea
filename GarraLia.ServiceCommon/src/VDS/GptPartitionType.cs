namespace GarraLia.ServiceCommon.VDS
{
	using System;

	/// <summary>
	/// GPT partition type GUIDs as defined by Windows (winioctl.h).
	/// </summary>
	public static class GptPartitionType
	{
		public static readonly Guid PARTITION_SYSTEM_GUID = new Guid("c12a7328-f81f-11d2-ba4b-00a0c93ec93b");
		public static readonly Guid PARTITION_MSFT_RESERVED_GUID = new Guid("e3c9e316-0b5c-4db8-817d-f92df00215ae");
		public static readonly Guid PARTITION_BASIC_DATA_GUID = new Guid("ebd0a0a2-b9e5-4433-87c0-68b6b72699c7");
		public static readonly Guid PARTITION_MSFT_RECOVERY_GUID = new Guid("de94bba4-06d1-4d40-a16a-bfd50179d6ac");

		/// <summary>
		/// The name of a known type, or the GUID itself for any other.
		/// </summary>
		public static string GetName(Guid gptType)
		{
			if (gptType == PARTITION_SYSTEM_GUID) return nameof(PARTITION_SYSTEM_GUID);
			if (gptType == PARTITION_MSFT_RESERVED_GUID) return nameof(PARTITION_MSFT_RESERVED_GUID);
			if (gptType == PARTITION_BASIC_DATA_GUID) return nameof(PARTITION_BASIC_DATA_GUID);
			if (gptType == PARTITION_MSFT_RECOVERY_GUID) return nameof(PARTITION_MSFT_RECOVERY_GUID);
			return gptType.ToString();
		}
	}
}
