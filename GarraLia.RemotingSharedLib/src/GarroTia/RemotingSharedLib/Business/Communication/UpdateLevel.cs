/*
 * Update urgency levels; Error sits at -1, below None, which is the zero default.
 */
namespace GarroTia.RemotingSharedLib.Business.Communication
{
    public enum UpdateLevel
    {
        Error = -1,
        None = 0,
        Normal = 1,
        Critical = 2
    }
}
