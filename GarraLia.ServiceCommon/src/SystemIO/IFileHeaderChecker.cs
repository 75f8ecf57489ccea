namespace GarraLia.ServiceCommon.SystemIO
{
	/// <summary>
	/// Represents a file header checker
	/// </summary>
	public interface IFileHeaderChecker
	{
		/// <summary>
		/// Determines if the first 512 bytes form a valid header
		/// </summary>
		/// <param name="buffer">The first 512 bytes of a file</param>
		/// <returns></returns>
		bool IsValid(byte[] buffer);
	}
}
