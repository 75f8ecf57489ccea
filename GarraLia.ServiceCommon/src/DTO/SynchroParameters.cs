/*
 * Adds server-space limits, the backup report info and scheduling data to the temp-folder,
 * diagnostics and storage-type settings of the base.
 */
using GarraLia.ServiceCommon.Reports;

namespace GarraLia.ServiceCommon.DTO
{
    public class SynchroParameters : AParametersBase
    {
        public long FreeSpaceRemaining { get; set; }
        public long MaxServerSize { get; set; }
        public bool StorageLimited { get; set; }
        public BackupsInfo ReportsInfo { get; set; }
        public bool IsScheduled { get; set; }
        public ScheduleInfo ScheduleInfo { get; set; }
    }
}
