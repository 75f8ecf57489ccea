namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Selection management class. Implemented by the
    /// selection client and the restore server.
    /// Defines the hierarchy operations between all
    /// the file system items.
    /// </summary>
    public interface ISelectionManager
    {
        /// <summary>
        /// Toggle the state of the item in the passed path.
        /// </summary>
        SelectionItemState ToggleState(string path, FileAttributeType type);

        /// <summary>
        /// Get the selected state of an item.
        /// </summary>
        /// <param name="path">Path to the element.</param>
        /// <param name="type">Type of the element.</param>
        /// <returns>Selection state of the element.</returns>
        SelectionItemState GetState(string path, FileAttributeType type);

        /// <summary>
        /// Get if the item has children.
        /// </summary>
        /// <param name="path">Path of the element.</param>
        /// <param name="type">Type of the element.</param>
        /// <returns>The selection state of the item's children</returns>
        bool HasChildren(string path, FileAttributeType type);

        /// <summary>
        /// Get if the item has children with passed state.
        /// </summary>
        /// <param name="path">Path of the element.</param>
        /// <param name="type">Type of the element.</param>
        /// <param name="state">Requested state.</param>
        /// <returns>True if the children has the requested state.</returns>
        bool HasChildrenWithState(string path, FileAttributeType type, SelectionItemState state);

        /// <summary>
        /// When items is null, the manager builds the list itself; otherwise the given list is
        /// used.
        /// </summary>
        IList<ISelectionItem> GetSelectionsItems(IList<ISelectionItem> items = null);
    }
}
