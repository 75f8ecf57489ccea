/*
 * Connection-settings view model that adds nothing to its base and only passes the selector on to
 * it.
 */
using GarroTia.ViewModel.Common;
using GarroTia.ViewModel.Common.ConfigurationModel;

namespace RalneFen.ViewModel.Models.ConfigurationModel
{
	public class ConnectionChangeViewModel : ConnectionConfigurationViewModelBase
	{
		public ConnectionChangeViewModel(IViewModelSelector modelselector) : base(modelselector)
		{
		}
	}
}
