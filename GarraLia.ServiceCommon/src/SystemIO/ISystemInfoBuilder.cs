namespace GarraLia.ServiceCommon.SystemIO
{
	using Information;

	/// <summary>
	/// Collect system information
	/// </summary>
	public interface ISystemInfoBuilder
	{

		#region ---------------- Properties

		/// <summary>
		/// Gets current platform identifier
		/// </summary>
		IServicePlatformFactory PlatformFactory { get; set; }

		#endregion

		#region ---------------- Others

		/// <summary>
		/// Create system information
		/// </summary>
		/// <param name="tempFolder"></param>
		/// <returns></returns>
		SystemInfo CreateSystemInfo(string tempFolder);

		#endregion
	}
}
