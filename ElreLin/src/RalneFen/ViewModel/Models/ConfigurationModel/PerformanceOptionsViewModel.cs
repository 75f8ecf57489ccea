/*
 * Performance settings page that adds nothing of its own; all its behaviour comes from
 * PerformanceConfigurationViewModelBase.
 */
namespace RalneFen.ViewModel.Models.ConfigurationModel
{
    using GarroTia.RemotingSharedLib;
    using GarroTia.RemotingSharedLib.Business.UserContent;
    using GarroTia.RemotingSharedLib.Business;
    using System.Security;
    using GarroTia.ViewModel.Common;
    using GarroTia.ViewModel.Common.ConfigurationModel;

    public class PerformanceOptionsViewModel : PerformanceConfigurationViewModelBase
    {
        public PerformanceOptionsViewModel(IViewModelSelector modelSelector) : base(modelSelector)
        {
        }
    }
}
