/*
 * Adds nothing to ConnectionConfigurationViewModelBase; its only member, the constructor, passes
 * the view-model selector on.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.ConfigurationModel;

namespace ElreLin.ViewModel.Models.ConfigurationModel
{
	public class ConnectionChangeViewModel : ConnectionConfigurationViewModelBase
	{
		#region ctors

		public ConnectionChangeViewModel(IViewModelSelector modelselector)
			: base(modelselector)
		{
		}

		#endregion
	}
}
