/*
 * Two choices for when a report is sent after backups.
 */
namespace RalneFen.ViewModel.Models.ConfigurationModel
{
    public enum SendReportOptions
    {
        AfterEachBackup,
        OnlyWhenErrorInBackup
    }
}
