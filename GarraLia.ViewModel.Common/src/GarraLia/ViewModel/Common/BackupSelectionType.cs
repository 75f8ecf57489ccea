/*
 * Which backup to use: the latest, an older one, or a specific version.
 */
namespace GarraLia.ViewModel.Common
{
    public enum BackupSelectionType
    {
        LastBackup,
        OlderBackup,
        SpecificVersion,
    }
}
