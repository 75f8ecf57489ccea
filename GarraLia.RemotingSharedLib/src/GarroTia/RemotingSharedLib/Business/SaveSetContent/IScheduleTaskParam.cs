/*
 * One named string parameter attached to a scheduled task through TaskId.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public interface IScheduleTaskParam
    {
        long TaskId { get; set; }
        string ParamName { get; set; }
        string ParamValue { get; set; }
    }
}
