/*
 * Exposes the shared performance-configuration view model unchanged, handing the selector to its
 * base.
 */
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.ConfigurationModel;

namespace ElreLin.ViewModel.Models.ConfigurationModel
{
    public class PerformanceOptionsViewModel : PerformanceConfigurationViewModelBase
    {
        public PerformanceOptionsViewModel(IViewModelSelector modelSelector)
            : base(modelSelector)
        {         
        }
    }
}
