/*
 * Wizard steps in declared order, from the save-set name to Complete.
 */
namespace RalneFen.ViewModel.Models
{
    using GarroTia.ViewModel.Common.SaveSetModel;
    using GarroTia.ViewModel.Common;

    public enum WizardStep
    {
        SaveSetName,
        StorageType,
        Planification,
        AdvancedOptions,
        Complete
    }
}
