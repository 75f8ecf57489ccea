/*
 * Element outcome states numbered 0 to 2, with COMPLETE as the zero default.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum ReportElementState
    {
        COMPLETE = 0,
        UNCOMPLETE = 1,
        ERROR = 2
    }
}
