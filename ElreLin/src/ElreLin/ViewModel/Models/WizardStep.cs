/*
 * Wizard stages in order: name, storage, Planification, advanced options, complete.
 */
namespace ElreLin.ViewModel.Models
{
    public enum WizardStep
    {
        SaveSetName,
        StorageType,
        Planification,
        AdvancedOptions,
        Complete
    }
}
