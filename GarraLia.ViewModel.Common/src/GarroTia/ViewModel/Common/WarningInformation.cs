/*
 * A view model that carries a name, a counter and a file state, with no behaviour beyond
 * ViewModelBase and plain auto-properties.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ViewModel.Common;

// ReSharper disable once CheckNamespace
namespace GarroTia.ViewModel.Common
{
    public class WarningInformation : ViewModelBase
    {
        public string Name { get; set; }
        public long  Counter { get; set; }
        public FileState FileTransactionState { get; set; }
    }
}
