/*
 * Adds nothing to FileGroupsConfigurationViewModelBase; its only member, the constructor, passes
 * the view-model selector on.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.ConfigurationModel;

namespace ElreLin.ViewModel.Models.ConfigurationModel
{
	public class FileGroupsChangeViewModel : FileGroupsConfigurationViewModelBase
	{
		#region Ctors

		public FileGroupsChangeViewModel(IViewModelSelector modelselector)
			: base(modelselector)
		{
		}

		#endregion
	}
}
