/*
 * Restore stages in declaration order: save set, files, location, complete.
 */
namespace ElreLin.ViewModel.Models
{
    public enum RestoreStep
    {
        SaveSetSelection,
        FileSelection,
        RestoreLocation,
        Complete,
    }
}
