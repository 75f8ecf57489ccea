namespace GarraLia.ServiceCommon.SystemIO
{
	/// <summary>
	/// Move inner stream to the begin
	/// </summary>
	public interface IsRewindable
	{
		/// <summary>
		/// Call before reading the stream a second time.
		/// </summary>
		void Rewind();
	}
}
