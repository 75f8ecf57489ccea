namespace GarraLia.ServiceCommon.VDS
{
	/// <summary>
	/// A keyboard layout offered by the recovery system (IWinPESystem).
	/// </summary>
	public class KeyboardLayout
	{
	}
}
