/*
 * Two report-sending choices: after every backup, or only on backup errors.
 */
namespace ElreLin.ViewModel.Models.ConfigurationModel
{
    public enum SendReportOptions
    {
        AfterEachBackup,
        OnlyWhenErrorInBackup
    }
}
