/*
 * Gives the file-group configuration screen for changes a concrete type; it adds nothing to the
 * shared base behaviour.
 */
using GarroTia.ViewModel.Common.ConfigurationModel;
using GarroTia.ViewModel.Common;

namespace RalneFen.ViewModel.Models.ConfigurationModel
{
    public class FileGroupsChangeViewModel : FileGroupsConfigurationViewModelBase
    {
        public FileGroupsChangeViewModel(IViewModelSelector modelselector)
            : base(modelselector)
        {
        }
    }
}
