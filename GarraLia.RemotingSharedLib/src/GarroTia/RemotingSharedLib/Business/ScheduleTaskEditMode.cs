/*
 * Says whether editing a schedule task creates a new task or updates an existing one.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum ScheduleTaskEditMode
    {
        Create,
        Update
    }
}
