/*
 * Wraps a virtual machine entry of an analysis result, exposing only its name and path. It adds no
 * icon or date to the base check and enable state.
 */
namespace GarroTia.ViewModel.Common
{
    using RemotingSharedLib;

    public class AnalysisResultVirtualMachineItemViewModel : AnalysisResultItemViewModel
    {
        private readonly AnalysisResultVirtualMachineItem _virtualMachineItem;

        public AnalysisResultVirtualMachineItemViewModel(AnalysisResultVirtualMachineItem virtualMachineItem, SelectionAnalysisRule parent)
            : base(parent)
        {
            this._virtualMachineItem = virtualMachineItem;
        }

        /// <summary>
        /// The check state is never set here, so it starts false.
        /// </summary>
        public override string Name => this._virtualMachineItem.Name;

        public override string Path => this._virtualMachineItem.Path;
    }
}
