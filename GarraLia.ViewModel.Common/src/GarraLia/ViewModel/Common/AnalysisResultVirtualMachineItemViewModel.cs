/*
 * Wraps one virtual machine entry from an analysis result, exposing its name and path for a list
 * row. Its checked state starts at the base default of false.
 */
using GarraLia.RemotingSharedLib;

namespace GarraLia.ViewModel.Common
{
    public class AnalysisResultVirtualMachineItemViewModel : AnalysisResultItemViewModel
    {
        private AnalysisResultVirtualMachineItem _virtualMachineItem;

        public AnalysisResultVirtualMachineItemViewModel(AnalysisResultVirtualMachineItem virtualMachineItem,
            SelectionAnalysisRule parent) : base(parent)
        {
            this._virtualMachineItem = virtualMachineItem;
        }

        public override string Name
        {
            get
            {
                return this._virtualMachineItem.Name;
            }
        }

        public override string Path
        {
            get
            {
                return this._virtualMachineItem.Path;
            }
        }
    }
}
