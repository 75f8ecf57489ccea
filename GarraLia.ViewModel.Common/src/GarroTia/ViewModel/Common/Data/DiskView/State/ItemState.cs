namespace GarroTia.ViewModel.Common.Data.DiskView.State
{
    /// <summary>
    /// One selection state of a tree item. Items switch states through EnterState and LeaveState.
    /// </summary>
    public interface ItemState
    {
        /// <summary>
        /// Null stands for a partly checked state, as in a three-state check box.
        /// </summary>
        bool? IsChecked { get; }
        bool IsExcluded { get; }
        bool IsSelected { get; }

        void DoClick(ItemBase item);
        /// <summary>
        /// The state that children take when their parent is in this state.
        /// </summary>
        ItemState ImpliedStateForChildren();

        /// <summary>
        /// Updates the parent state.
        /// </summary>
        /// <param name="item"></param>
        void UpdateParentState(ItemBase item);

        /// <summary>
        /// Updates the children state.
        /// </summary>
        /// <param name="folder">The folder.</param>
        void UpdateChildrenState(FolderItem folder);

        /// <summary>
        /// Do the work when entering a new State
        /// </summary>
        /// <param name="item">The item.</param>
        void EnterState(ItemBase item);

        /// <summary>
        /// Do the work when when leavin the satet
        /// </summary>
        /// <param name="item">The item.</param>
        void LeaveState(ItemBase item);
    }
}
