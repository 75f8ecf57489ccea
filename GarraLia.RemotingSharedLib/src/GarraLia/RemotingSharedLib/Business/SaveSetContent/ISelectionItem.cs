namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Interface for selections. The Item to protect
    /// Path could reference a file or a folder.
    /// The item path must respect the syntax especified by lpszrealpath.
    /// </summary>
    public interface ISelectionItem : IComparable<ISelectionItem>, IEquatable<ISelectionItem>, ICloneable
    {
        #region Properties

        /// <summary>
        /// State of the selected element from our point
        /// of view
        /// </summary>
        SelectionItemState State { get; set; }

        /// <summary>
        /// Is this item excluded?
        /// </summary>
        bool Excluded { get; set; }

        /// <summary>
        /// Item path.
        /// </summary>
        string ItemPath { get; set; }

        /// <summary>
        /// Type of FileAttributeType (File or Directory)
        /// </summary>
        FileAttributeType Type { get; set; }

        /// <summary>
        /// Auto-selection
        /// </summary>
        List<FileFilter> Filters { get; set; }

        #endregion
    }
}
