/*
 * Specializes the shared save-set list view model for backups: the selector and save sets pass
 * unchanged to the base class, and Operation always reports Backup.
 */
using GarroTia.Common.Config;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Configuration;
using GarroTia.ViewModel.Common;

namespace RalneFen.ViewModel.Models
{
	public class BackupSaveSetListViewModel : SaveSetListViewModel
	{
		public BackupSaveSetListViewModel( IViewModelSelector modelselector, SaveSets savesets )
			: base( modelselector, savesets )
		{
		}

		public override OperationType Operation
		{
			get { return OperationType.Backup; }
		}
	}
}
