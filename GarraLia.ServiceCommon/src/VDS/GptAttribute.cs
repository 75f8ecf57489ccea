namespace GarraLia.ServiceCommon.VDS
{
	using System;

	/// <summary>
	/// GPT attribute
	/// </summary>
	[Flags]
	public enum GptAttribute : ulong
	{
		/// <summary>
		/// Flags values combine bitwise, e.g. Hidden | NoDriveLetter gives 0xC000000000000000.
		/// </summary>
		None = 0x0ul,
		PlatformRequired = 0x1ul,
		NoDriveLetter = 0x8000000000000000ul,
		Hidden = 0x4000000000000000ul,
		ShadowCopy = 0x2000000000000000ul,
		ReadOnly = 0x1000000000000000ul
	}
}
