/*
 * Save-set list view model fixed to backup: it passes its arguments unchanged to the base list and
 * always reports Backup as its operation.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ViewModel.Common;

namespace ElreLin.ViewModel.Models
{
    public class BackupSaveSetListViewModel : SaveSetListViewModel
    {
        public BackupSaveSetListViewModel(IViewModelSelector modelselector, SaveSets savesets) : base(modelselector, savesets)
        {
        }

        public override OperationType Operation
        {
            get { return OperationType.Backup; }
        }
    }
}
