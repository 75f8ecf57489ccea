using GarroTia.RemotingSharedLib.Configuration;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
    /// <summary>
    /// The explicit values fix the numbers stored for each choice, so reordering the members does
    /// not change them.
    /// </summary>
    public enum ReportEmailOptions
    {
        DontSendReport = 0,
        SendReportAfterEachBackup = 1,
        SendReportOnlyWhenErrorInBackup = 2
    }

    /// <summary>
    /// Options de l'Email report à envoyer apres un backup lancé hors du scheduler.
    /// sendAfterEachBackup : envoi de l'email à la fin du job
    /// sendOnlyWhenErrorInBackup : envoi de l'email que si le job a annoncé une erreur
    /// </summary>
    public enum SendReportOptions
    {
        /// <summary>
        /// Unlike ReportEmailOptions, this has no "don't send" choice.
        /// </summary>
        AfterEachBackup,
        OnlyWhenErrorInBackup
    }
}
